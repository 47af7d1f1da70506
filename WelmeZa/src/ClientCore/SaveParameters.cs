/*
 * Carries save options: path starts null, mapOnly false, and replay, compress and savePath true.
 */
namespace WelmeZa.ClientCore
{
    public class SaveParameters
    {
        public string path = null;
        public bool mapOnly = false;
        public bool replay = true;
        public bool compress = true;
        public bool savePath = true;
    }

}
