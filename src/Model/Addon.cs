namespace Ashita.Model
{
    public class Addon : NotifiableModel
    {
        #region Properties

        public string Name
        {
            get { return Get<string>("Name"); }
            set { Set("Name", value); }
        }

        public string Author
        {
            get { return Get<string>("Author"); }
            set { Set("Author", value); }
        }

        public string Description
        {
            get { return Get<string>("Description"); }
            set { Set("Description", value); }
        }

        public string UpdateFile
        {
            get { return Get<string>("UpdateFile"); }
            set { Set("UpdateFile", value); }
        }

        public long Time
        {
            get { return Get<long>("Time"); }
            set { Set("Time", value); }
        }

        public bool Installed
        {
            get { return Get<bool>("Installed"); }
            set { Set("Installed", value); }
        }
        #endregion
    }
}
