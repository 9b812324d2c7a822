using System.Collections.Generic;

namespace DicomItemReader
{
    /// <summary>
    /// The VR of the standard data elements an image header commonly holds, and the rules that
    /// depend on a VR.
    /// </summary>
    class VRs
    {
        /// <summary>
        /// Item and delimiter tags have no VR (0), so an item is never taken for a sequence.
        /// </summary>
        private static readonly Dictionary<uint, ushort> table = new Dictionary<uint, ushort>
        {
            { 0x00020001, Tags.DATA_TYPE_OB }, // File Meta Information Version
            { 0x00020002, Tags.DATA_TYPE_UI }, // Media Storage SOP Class UID
            { 0x00020003, Tags.DATA_TYPE_UI }, // Media Storage SOP Instance UID
            { 0x00020010, Tags.DATA_TYPE_UI }, // Transfer Syntax UID
            { 0x00020012, Tags.DATA_TYPE_UI }, // Implementation Class UID
            { 0x00080005, Tags.DATA_TYPE_CS }, // Specific Character Set
            { 0x00080008, Tags.DATA_TYPE_CS }, // Image Type
            { 0x00080016, Tags.DATA_TYPE_UI }, // SOP Class UID
            { 0x00080018, Tags.DATA_TYPE_UI }, // SOP Instance UID
            { 0x00080020, Tags.DATA_TYPE_DA }, // Study Date
            { 0x00080030, Tags.DATA_TYPE_TM }, // Study Time
            { 0x00080050, Tags.DATA_TYPE_SH }, // Accession Number
            { 0x00080060, Tags.DATA_TYPE_CS }, // Modality
            { 0x00080070, Tags.DATA_TYPE_LO }, // Manufacturer
            { 0x00080100, Tags.DATA_TYPE_SH }, // Code Value
            { 0x00080102, Tags.DATA_TYPE_SH }, // Coding Scheme Designator
            { 0x00080104, Tags.DATA_TYPE_LO }, // Code Meaning
            { 0x00080121, Tags.DATA_TYPE_SQ }, // Equivalent Code Sequence
            { 0x00081030, Tags.DATA_TYPE_LO }, // Study Description
            { 0x00081032, Tags.DATA_TYPE_SQ }, // Procedure Code Sequence
            { 0x0008103E, Tags.DATA_TYPE_LO }, // Series Description
            { 0x00100010, Tags.DATA_TYPE_PN }, // Patient's Name
            { 0x00100020, Tags.DATA_TYPE_LO }, // Patient ID
            { 0x00100030, Tags.DATA_TYPE_DA }, // Patient's Birth Date
            { 0x00100040, Tags.DATA_TYPE_CS }, // Patient's Sex
            { 0x00101010, Tags.DATA_TYPE_AS }, // Patient's Age
            { 0x00180050, Tags.DATA_TYPE_DS }, // Slice Thickness
            { 0x00180060, Tags.DATA_TYPE_DS }, // KVP
            { 0x00185100, Tags.DATA_TYPE_CS }, // Patient Position
            { 0x0020000D, Tags.DATA_TYPE_UI }, // Study Instance UID
            { 0x0020000E, Tags.DATA_TYPE_UI }, // Series Instance UID
            { 0x00200010, Tags.DATA_TYPE_SH }, // Study ID
            { 0x00200011, Tags.DATA_TYPE_IS }, // Series Number
            { 0x00200013, Tags.DATA_TYPE_IS }, // Instance Number
            { 0x00200032, Tags.DATA_TYPE_DS }, // Image Position (Patient)
            { 0x00200037, Tags.DATA_TYPE_DS }, // Image Orientation (Patient)
            { 0x00280002, Tags.DATA_TYPE_US }, // Samples per Pixel
            { 0x00280004, Tags.DATA_TYPE_CS }, // Photometric Interpretation
            { 0x00280010, Tags.DATA_TYPE_US }, // Rows
            { 0x00280011, Tags.DATA_TYPE_US }, // Columns
            { 0x00280030, Tags.DATA_TYPE_DS }, // Pixel Spacing
            { 0x00280100, Tags.DATA_TYPE_US }, // Bits Allocated
            { 0x00280101, Tags.DATA_TYPE_US }, // Bits Stored
            { 0x00280102, Tags.DATA_TYPE_US }, // High Bit
            { 0x00280103, Tags.DATA_TYPE_US }, // Pixel Representation
            { 0x00281050, Tags.DATA_TYPE_DS }, // Window Center
            { 0x00281051, Tags.DATA_TYPE_DS }, // Window Width
            { 0x00281052, Tags.DATA_TYPE_DS }, // Rescale Intercept
            { 0x00281053, Tags.DATA_TYPE_DS }, // Rescale Slope
            { 0x7FE00010, Tags.DATA_TYPE_OW }, // Pixel Data
            { Tags.ITEM_TAG, 0 },
            { Tags.ITEM_DELIMITATION_TAG_TAG, 0 },
            { Tags.SEQUENCE_END_TAG, 0 },
        };

        /// <summary>
        /// Group length elements (gggg,0000) are UL; a tag outside the table is UN.
        /// </summary>
        public static ushort GetVR(uint tag)
        {
            ushort VR;
            if ((tag & 0x0000FFFF) == 0)
                return Tags.DATA_TYPE_UL;
            if (table.TryGetValue(tag, out VR))
                return VR;
            return Tags.DATA_TYPE_UN;
        }

        /// <summary>
        /// The fixed value length of a numeric VR, or 0 where the length varies.
        /// </summary>
        public static uint getLen(ushort VR)
        {
            switch (VR)
            {
                case Tags.DATA_TYPE_US:
                case Tags.DATA_TYPE_SS:
                    return 2;
                case Tags.DATA_TYPE_UL:
                case Tags.DATA_TYPE_SL:
                case Tags.DATA_TYPE_FL:
                    return 4;
                case Tags.DATA_TYPE_FD:
                    return 8;
                default:
                    return 0;
            }
        }

        public static bool IsStringValue(ushort VR)
        {
            switch (VR)
            {
                case Tags.DATA_TYPE_AE:
                case Tags.DATA_TYPE_AS:
                case Tags.DATA_TYPE_CS:
                case Tags.DATA_TYPE_DA:
                case Tags.DATA_TYPE_DS:
                case Tags.DATA_TYPE_DT:
                case Tags.DATA_TYPE_IS:
                case Tags.DATA_TYPE_LO:
                case Tags.DATA_TYPE_LT:
                case Tags.DATA_TYPE_PN:
                case Tags.DATA_TYPE_SH:
                case Tags.DATA_TYPE_ST:
                case Tags.DATA_TYPE_TM:
                case Tags.DATA_TYPE_UI:
                case Tags.DATA_TYPE_UT:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// OB, OW, OF, UT, SQ and UN take a 4-byte length; every other VR a 2-byte one.
        /// </summary>
        public static bool IsLengthField16Bit(ushort VR)
        {
            switch (VR)
            {
                case Tags.DATA_TYPE_OB:
                case Tags.DATA_TYPE_OW:
                case Tags.DATA_TYPE_OF:
                case Tags.DATA_TYPE_UT:
                case Tags.DATA_TYPE_SQ:
                case Tags.DATA_TYPE_UN:
                    return false;
                default:
                    return true;
            }
        }
    }
}
