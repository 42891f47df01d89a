namespace Ashita.Model
{
    public class UpdateFile : NotifiableModel
    {
        public string FileName
        {
            get { return Get<string>("FileName"); }
            set { Set("FileName", value); }
        }
        public string LocalFile
        {
            get { return Get<string>("LocalFile"); }
            set { Set("LocalFile", value); }
        }
        public string RemoteFile
        {
            get { return Get<string>("RemoteFile"); }
            set { Set("RemoteFile", value); }
        }
        public string LocalChecksum
        {
            get { return Get<string>("LocalChecksum"); }
            set { Set("LocalChecksum", value); }
        }
        public string RemoteChecksum
        {
            get { return Get<string>("RemoteChecksum"); }
            set { Set("RemoteChecksum", value); }
        }
        public bool Updated
        {
            get { return Get<bool>("Updated"); }
            set { Set("Updated", value); }
        }
    }
}
