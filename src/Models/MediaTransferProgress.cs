using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Models
{
    /// <summary>
    /// Holds one media item's transfer details as strings. Every setter raises PropertyChanged; a
    /// new status also refreshes its description.
    /// </summary>
    public class MediaTransferProgress : INotifyPropertyChanged
    {
        private string id;

        public string Id
        {
            get => id;
            set { id = value; OnPropertyChanged(); }
        }

        private string title;

        public string Title
        {
            get => title;
            set { title = value; OnPropertyChanged(); }
        }

        private string artist;

        public string Artist
        {
            get => artist;
            set { artist = value; OnPropertyChanged(); }
        }

        private string album;

        public string Album
        {
            get => album;
            set { album = value; OnPropertyChanged(); }
        }

        private string fileName;

        public string FileName
        {
            get => fileName;
            set { fileName = value; OnPropertyChanged(); }
        }

        private string sourcePath;

        public string SourcePath
        {
            get => sourcePath;
            set { sourcePath = value; OnPropertyChanged(); }
        }

        private string destinationPath;

        public string DestinationPath
        {
            get => destinationPath;
            set { destinationPath = value; OnPropertyChanged(); }
        }

        private string duration;

        public string Duration
        {
            get => duration;
            set { duration = value; OnPropertyChanged(); }
        }

        private string progress;

        public string Progress
        {
            get => progress;
            set { progress = value; OnPropertyChanged(); }
        }

        private string workingProgressStatus;

        public string WorkingProgressStatus
        {
            get => workingProgressStatus;
            set { workingProgressStatus = value; OnPropertyChanged(); OnPropertyChanged(nameof(StatusDescription)); }
        }

        /// <summary>
        /// Derived on every read and never stored; a new status raises its change too. It yields the localized "to be compiled" text
        /// for two particular status values and an empty string for any other value, null included.
        /// </summary>
        public string StatusDescription
        {
            get
            {
                // Reads the property once into a local so that both comparisons check the same
                // value.
                var workingProgressStatus = this.WorkingProgressStatus;

                if (workingProgressStatus == a.xt.똜똝() ||
                    workingProgressStatus == a.xt.똜똄())
                    return Renrozo.Resources.Resources.ToBeCompiled;

                return string.Empty;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
