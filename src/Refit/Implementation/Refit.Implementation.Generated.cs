/*
 * Implements a Refit REST client interface by forwarding each method call to Refit's request
 * builder. A module initializer registers a factory for the interface, so Refit can build the
 * nested class from an HttpClient and an IRequestBuilder without reflecting over the type. Each
 * method packs its arguments into an object array and looks up the request function by method name
 * and a static array of parameter types. It then invokes that function with the stored client and
 * casts the untyped result back to a task of IApiResponse. A method's argument array and its type
 * array must list the same parameters in the interface's order.
 */
#pragma warning disable
namespace Refit.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using global::Refit;

    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static partial class Generated
    {
        /// <summary>
        /// Runs once when the module loads, before other code in this assembly, so the factory is
        /// in place before any instance of this interface is requested. The DynamicDependency
        /// attribute keeps the Generated class's members from being trimmed away, since they are
        /// reached only through this registration.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializerAttribute]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(global::Refit.Implementation.Generated))]
        public static void Initialize()
        {
            // The lambda is the factory Refit calls with the HttpClient and request builder it has
            // prepared. Registration is keyed by the interface type, so only requests for this
            // exact interface produce this class.
            global::Refit.RestService.RegisterGeneratedFactory(typeof(global::Renrozo.Common.Services.ISiaeClient), (client, builder) => new RenrozoCommonServicesISiaeClient(client, builder));
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private partial class RenrozoCommonServicesISiaeClient : global::Renrozo.Common.Services.ISiaeClient
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }

            /// <summary>
            /// Supplies, for a method name and a parameter-type list, the function that turns the
            /// arguments into an HTTP request and its response; every method below depends on it.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <summary>
            /// Keeps both values for the instance's lifetime. Every call reuses the same
            /// HttpClient, so settings on it such as the base address and default headers apply to
            /// all requests.
            /// </summary>
            public RenrozoCommonServicesISiaeClient(HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }



            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.Login.LoginResult>> Login(string basicAuthorization)
            {
                // Values are boxed in declaration order. The request function matches them to the
                // interface's parameters by position, so this order has to agree with the type
                // array passed alongside it.
                var ______arguments = new object[] { basicAuthorization };
                // The lookup uses both the name and the parameter types, so overloads with the
                // same name stay distinct. The returned function yields an untyped object, hence
                // the cast. ConfigureAwait(false) lets the continuation run off the caller's
                // context, such as the UI thread.
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.Login.LoginResult>>)requestBuilder.BuildRestResultFuncForMethod("Login", ______typeParameters)(Client, ______arguments)).ConfigureAwait(false);
            }


            /// <summary>
            /// Allocated once per class and shared by every call to Login; it selects the overload
            /// that takes a single string.
            /// </summary>
            private static readonly System.Type[] ______typeParameters = new global::System.Type[] { typeof(string) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.SiaeViewMembers>> GetDettagliUtente(string bearerAuthorization)
            {
                // Same pattern as Login: one string argument, paired with its own one-entry type
                // array below.
                var ______arguments = new object[] { bearerAuthorization };
                // The result is an IApiResponse, so the caller reads the HTTP status and the
                // deserialized content from it instead of receiving the bare body.
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.SiaeViewMembers>>)requestBuilder.BuildRestResultFuncForMethod("GetDettagliUtente", ______typeParameters0)(Client, ______arguments)).ConfigureAwait(false);
            }


            /// <summary>
            /// Holds the same single string type as the Login array but is a separate field,
            /// because each method keeps its own array.
            /// </summary>
            private static readonly System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(string) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.FindSetlist.FindSetlistResult>> GetSetlists(string bearerAuthorization, string idCrm, int page, int limit, bool ordinamentoAlfabetico)
            {
                // page, limit and the bool are boxed here. For example, page 2 and limit 20 become
                // two boxed Int32 values at positions 2 and 3, matching the typeof(int) entries in
                // the type array.
                var ______arguments = new object[] { bearerAuthorization, idCrm, page, limit, ordinamentoAlfabetico };
                // The cast target must equal the interface's declared return type exactly; a
                // mismatch would surface as an InvalidCastException at runtime, not at compile
                // time.
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.FindSetlist.FindSetlistResult>>)requestBuilder.BuildRestResultFuncForMethod("GetSetlists", ______typeParameters1)(Client, ______arguments)).ConfigureAwait(false);
            }


            /// <summary>
            /// Five entries in the same order as the five arguments above: string, string, int,
            /// int, bool.
            /// </summary>
            private static readonly System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(string), typeof(string), typeof(int), typeof(int), typeof(bool) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.SetlistDetailsSubscription.SubscriptionSetlist>> GetSetlistDetails(string bearerAuthorization, string idCrm, long setlistId)
            {
                // setlistId is a long, so it is boxed as Int64. Its type entry must be
                // typeof(long), not typeof(int), for the lookup to match the interface signature.
                var ______arguments = new object[] { bearerAuthorization, idCrm, setlistId };
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.SetlistDetailsSubscription.SubscriptionSetlist>>)requestBuilder.BuildRestResultFuncForMethod("GetSetlistDetails", ______typeParameters2)(Client, ______arguments)).ConfigureAwait(false);
            }


            private static readonly System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(string), typeof(string), typeof(long) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.CreateSetlist.CreateSetlistResult>> CreateSetlist(string bearerAuthorization, string idCrm, global::Renrozo.Common.Models.External.Siae.CreateSetlist.CreateSetlistRequest request)
            {
                // The request object goes into the array as a reference. How it is sent is decided
                // by the request function from the interface's attributes, not here.
                var ______arguments = new object[] { bearerAuthorization, idCrm, request };
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.CreateSetlist.CreateSetlistResult>>)requestBuilder.BuildRestResultFuncForMethod("CreateSetlist", ______typeParameters3)(Client, ______arguments)).ConfigureAwait(false);
            }


            private static readonly System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::Renrozo.Common.Models.External.Siae.CreateSetlist.CreateSetlistRequest) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.FindSong.FindSongResult>> GetCanzoni(string bearerAuthorization, int page, int limit, string titolo, string nominativo)
            {
                // The order differs from the setlist methods: there is no idCrm, and the two
                // paging integers come before the two strings, as the type array below reflects.
                var ______arguments = new object[] { bearerAuthorization, page, limit, titolo, nominativo };
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.FindSong.FindSongResult>>)requestBuilder.BuildRestResultFuncForMethod("GetCanzoni", ______typeParameters4)(Client, ______arguments)).ConfigureAwait(false);
            }


            private static readonly System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(string), typeof(int), typeof(int), typeof(string), typeof(string) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::System.Collections.Generic.List<global::Renrozo.Common.Models.External.Siae.SetlistDetailsSubscription.SongInSetlist>>> AddCanzoniToSetlist(string bearerAuthorization, string idCrm, long setlistId, global::Renrozo.Common.Models.External.Siae.AddSongsToSetlist.AddSongsToSetlistRequest request)
            {
                // Four arguments. The response content is a list, so the cast target nests List
                // inside IApiResponse inside Task.
                var ______arguments = new object[] { bearerAuthorization, idCrm, setlistId, request };
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::System.Collections.Generic.List<global::Renrozo.Common.Models.External.Siae.SetlistDetailsSubscription.SongInSetlist>>>)requestBuilder.BuildRestResultFuncForMethod("AddCanzoniToSetlist", ______typeParameters5)(Client, ______arguments)).ConfigureAwait(false);
            }


            private static readonly System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(string), typeof(string), typeof(long), typeof(global::Renrozo.Common.Models.External.Siae.AddSongsToSetlist.AddSongsToSetlistRequest) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.FindRadioProgram.FindRadioProgramResult>> GetListaProgrammi(string bearerAuthorization, string idCrm, global::Renrozo.Common.Models.External.Siae.SetlistDetailsRadio.RadioSetlist request)
            {
                var ______arguments = new object[] { bearerAuthorization, idCrm, request };
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.FindRadioProgram.FindRadioProgramResult>>)requestBuilder.BuildRestResultFuncForMethod("GetListaProgrammi", ______typeParameters6)(Client, ______arguments)).ConfigureAwait(false);
            }


            private static readonly System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::Renrozo.Common.Models.External.Siae.SetlistDetailsRadio.RadioSetlist) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.SetlistDetailsSubscription.SubscriptionSetlist>> DeleteSetlist(string bearerAuthorization, string idCrm, long setlistId, global::Renrozo.Common.Models.External.Siae.DeleteSetlist.DeleteSetlistRequest request)
            {
                // The delete, rename and assign calls share one four-argument shape: token, idCrm,
                // setlist id and a request object, each with its own type array.
                var ______arguments = new object[] { bearerAuthorization, idCrm, setlistId, request };
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.SetlistDetailsSubscription.SubscriptionSetlist>>)requestBuilder.BuildRestResultFuncForMethod("DeleteSetlist", ______typeParameters7)(Client, ______arguments)).ConfigureAwait(false);
            }


            private static readonly System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(string), typeof(string), typeof(long), typeof(global::Renrozo.Common.Models.External.Siae.DeleteSetlist.DeleteSetlistRequest) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.SetlistDetailsSubscription.SubscriptionSetlist>> RenameSetlist(string bearerAuthorization, string idCrm, long setlistId, global::Renrozo.Common.Models.External.Siae.RenameSetlist.RenameSetlistRequest request)
            {
                var ______arguments = new object[] { bearerAuthorization, idCrm, setlistId, request };
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.SetlistDetailsSubscription.SubscriptionSetlist>>)requestBuilder.BuildRestResultFuncForMethod("RenameSetlist", ______typeParameters8)(Client, ______arguments)).ConfigureAwait(false);
            }


            private static readonly System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(string), typeof(string), typeof(long), typeof(global::Renrozo.Common.Models.External.Siae.RenameSetlist.RenameSetlistRequest) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.AssegnaPm.AssegnaPmResult>> AssegnaPm(string bearerAuthorization, string idCrm, long setlistId, global::Renrozo.Common.Models.External.Siae.AssegnaPm.AssegnaPmRequest request)
            {
                var ______arguments = new object[] { bearerAuthorization, idCrm, setlistId, request };
                return await ((global::System.Threading.Tasks.Task<global::Refit.IApiResponse<global::Renrozo.Common.Models.External.Siae.AssegnaPm.AssegnaPmResult>>)requestBuilder.BuildRestResultFuncForMethod("AssegnaPm", ______typeParameters9)(Client, ______arguments)).ConfigureAwait(false);
            }


            /// <summary>
            /// The numeric suffix only keeps each type-array field name unique within the class.
            /// </summary>
            private static readonly System.Type[] ______typeParameters9 = new global::System.Type[] { typeof(string), typeof(string), typeof(long), typeof(global::Renrozo.Common.Models.External.Siae.AssegnaPm.AssegnaPmRequest) };
        }
    }
}
#pragma warning restore
