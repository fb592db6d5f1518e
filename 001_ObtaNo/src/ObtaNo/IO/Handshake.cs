/*
 * Exchanges and checks version numbers when a reliable connection opens. WriteHandshake packs this
 * side's version and its required version into a length-prefixed message. ParseHandshake reads the
 * peer's two packed ints, and isValid compares them both ways. If either side is too old, isValid
 * shows a notification and returns false. ParseHandshake has to run before isValid.
 */
using System;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    public class Handshake
    {
        public static ILogger log = LoggerFactory.GetLogger("HandShake");

        protected Version remoteVersion;
        protected Version remoteRequired;
        protected Version requiredVersion;

        public Handshake(Version reqVersion)
        {
            requiredVersion = reqVersion;
        }

        internal Version parseInt(int i)
        {
            // Packing puts the major number in the top byte, the minor in the next byte and the
            // build in the low 16 bits; for example, 0x01020003 gives 1.2.3.
            return new Version(i >> 24 & 255, i >> 16 & 255, i & 65535);
        }

        internal void ParseHandshake(BMStream input)
        {
            remoteVersion = parseInt(input.ReadInt());
            remoteRequired = parseInt(input.ReadInt());
            log.Debug("got the versions: {0}, {1}", new object[] { remoteVersion, remoteRequired });
        }

        internal BMStream WriteHandshake()
        {
            BMStream output = new BMStream(10);
            // A length prefix of 8, matching the two 4-byte ints that follow. It is the same
            // framing WaitForData reads.
            output.WriteInt(8);
            output.WriteInt(SettingsManager.VERSION.Major << 24 | SettingsManager.VERSION.Minor << 16 | SettingsManager.VERSION.Build);
            // The required version is sent without a build part, so only its major and minor
            // numbers reach the peer.
            output.WriteInt(requiredVersion.Major << 24 | requiredVersion.Minor << 16);
            return output;
        }

        internal static string GetStringVersion(int version)
        {
            int major = version >> 24 & 255;
            int minor = version >> 16 & 255;
            int build = version & 65535;
            return major + "." + minor + "." + build;
        }

        internal bool isValid()
        {
            int hostComparison = SettingsManager.VERSION.CompareTo(remoteRequired);
            int deviceComparison = requiredVersion.CompareTo(remoteVersion);
            if (hostComparison == -1)
            {
                BMNotification.Show("Old Game Version Detected. Contact Game Developer.", BMNotificationType.ERROR);
                log.Error("Host is not new enough for client version: {0}, {1}", new object[] { SettingsManager.VERSION, remoteRequired });
                return false;
            }
            if (deviceComparison == 1)
            {
                BMNotification.Show("You must update your iPhone App to play this game.", BMNotificationType.ERROR);
                log.Error("Device not updated: {0}, {1}", new object[] { requiredVersion, remoteVersion });
                return false;
            }
            return true;
        }
    }
}
