/*
 * Constants used to build the resource names and file extension for alarm icon images.
 */
namespace Torrimex.Obdatra.AlarmUserInterface
{
    public class AlarmUserInterfaceConstants
    {
        public const string IMAGE_PATH_BASE = ".AlarmIcons.";
        public const string IMAGE_FILE_EXTENSION = ".jpg";

        private AlarmUserInterfaceConstants()
        {
        }
    }
}
