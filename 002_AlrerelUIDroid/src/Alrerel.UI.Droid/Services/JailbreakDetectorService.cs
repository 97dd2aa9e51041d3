using System.IO;
using System.Linq;
using Alrerel.Interfaces;

namespace Alrerel.Droid.Services
{
    // A rooted phone has a su binary or the Superuser app.
    public class JailbreakDetectorService : IJailbreakDetectorService
    {
        private static readonly string[] _rootFiles =
        {
            "/system/app/Superuser.apk", "/sbin/su", "/system/bin/su", "/system/xbin/su", "/data/local/xbin/su", "/data/local/bin/su", "/system/sd/xbin/su"
        };

        public bool CheckIsJailBroken()
        {
            return _rootFiles.Any(File.Exists);
        }
    }
}
