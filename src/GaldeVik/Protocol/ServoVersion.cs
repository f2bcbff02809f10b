/*
 * A drive firmware version as the pages show it, "a.b.c(d.e.f)". From the drive it comes as one
 * u32 (the version reply, or parameters 0xA00B/0xA00C): the high half gives a.b.c and the low half
 * d.e.f, each half split as 4 bits, 4 bits, 8 bits. That split is fixed by nothing else in the
 * program and is to be checked against a drive. Zero, or no answer, prints "0.0.0(0.0.0)". The
 * text form reads back its own VersionStr and also short forms such as "V1.0.0".
 */
using System;

namespace GaldeVik.GeneralService
{
    public class ServoVersion
    {
        private int[] fields = new int[6];
        private bool onlyInit = true;

        public ServoVersion()
        {
        }

        public ServoVersion(string verStr)
        {
            string[] parts = verStr.TrimStart('V', 'v').Split(new char[] { '.', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length && i < fields.Length; i++)
            {
                int.TryParse(parts[i], out fields[i]);
            }
            onlyInit = false;
        }

        public string VersionStr
        {
            get { return string.Format("{0}.{1}.{2}({3}.{4}.{5})", fields[0], fields[1], fields[2], fields[3], fields[4], fields[5]); }
        }

        public void InitFromServo(uint version)
        {
            fields[0] = (int)(version >> 28);
            fields[1] = (int)((version >> 24) & 0x0F);
            fields[2] = (int)((version >> 16) & 0xFF);
            fields[3] = (int)((version >> 12) & 0x0F);
            fields[4] = (int)((version >> 8) & 0x0F);
            fields[5] = (int)(version & 0xFF);
            onlyInit = false;
        }

        /// <summary>
        /// True when the major and sub numbers (a and b) are the same.
        /// </summary>
        public bool SameMajorSubVer(ServoVersion other)
        {
            return fields[0] == other.fields[0] && fields[1] == other.fields[1];
        }

        /// <summary>
        /// True while the version was set neither from the drive nor from a file.
        /// </summary>
        public bool IsOnlyInitVersion()
        {
            return onlyInit;
        }
    }
}
