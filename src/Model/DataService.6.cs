using System.Security.Cryptography;
using System.Xml.Serialization;
using Ashita.Classes;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Ashita.Model
{
    public partial class DataService : IDataService
    {
    }
}
