/*
 * Stores one NPath per ImageType in an array indexed by the enum's integer value. The array is
 * sized once in the constructor from the largest defined value, so any entry never set reads as
 * null.
 */
using System;
using NiceIO;
using WinPlayerBuildProgram.Data;

namespace WinPlayerBuildProgram
{
    class ProjectImages
    {
        public ProjectImages()
        {
            Paths = new NPath[MaxEnumValue() + 1];
        }

        public int MaxEnumValue()
        {
            var max = 0;
            foreach (ImageType type in Enum.GetValues(typeof(ImageType)))
            {
                var val = (int)type;
                if (val > max)
                {
                    max = val;
                }
            }

            return max;
        }

        NPath[] Paths;

        [System.Runtime.Serialization.IgnoreDataMember]
        public NPath this[ImageType type]
        {
            get => Paths[(int)type];
            set => Paths[(int)type] = value;
        }
    }
} // namespace WinPlayerBuildProgram
