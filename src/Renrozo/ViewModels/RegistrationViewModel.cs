/*
 * Passes a user name and password to Accounts.RegisterAsync and returns its result.
 */
using System.Threading.Tasks;
using Renrozo.Core;

namespace Renrozo.ViewModels;

public class RegistrationViewModel : ViewModelBase
{
    public async Task<bool> RegisterAsync(string userName, string password)
    {
        return await Accounts.RegisterAsync(userName, password);
    }
}
