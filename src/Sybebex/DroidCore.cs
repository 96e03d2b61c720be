using Android.App;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using AlriRo.AppInfo;

namespace Sybebex
{
    class DroidCore : AppCore
    {
        string _dataPath;
        public override string DataPath
        {
            get
            {
                if (_dataPath == null)
                {
                    // GetDir creates the folder if it is missing. Android prefixes "app_", giving
                    // app_data under the app's private storage. The path is cached for the life of
                    // this instance.
                    _dataPath = Application.Context.GetDir("data", Android.Content.FileCreationMode.Private).AbsolutePath;
                }
                return _dataPath;
            }
        }

        public override BuildInfo LoadBuildInfo()
        {
            // Reads from the APK's assets, so the file must be bundled at build time. The stream
            // and reader are disposed on return. A missing file throws here.
            using Stream stream = Application.Context.Assets.Open("buildinfo.xml");
            using XmlReader xmlReader = XmlReader.Create(stream);
            XmlSerializer serializer = new XmlSerializer(typeof(BuildInfo));
            // Using "as" returns null instead of throwing if the result is not a BuildInfo.
            return serializer.Deserialize(xmlReader) as BuildInfo;
        }

        public override AppInfoXML LoadBundleAppInfo()
        {
            using Stream stream = Application.Context.Assets.Open("appinfo.xml");
            using XmlReader xmlReader = XmlReader.Create(stream);
            XmlSerializer serializer = new XmlSerializer(typeof(AppInfoXML));
            return serializer.Deserialize(xmlReader) as AppInfoXML;
        }

    }
}
