/*
 * What CPUID tells of one logical processor: vendor, brand string and family, model, stepping.
 */
using System.Text;
using MyNetLibrary.WinRing0;

namespace W999Lib.Hardware.CPU
{
    /// <summary>
    /// Only Read builds instances, and the private setters keep them fixed afterwards.
    /// </summary>
    public class CPUID
    {
        public string Vendor { get; private set; }
        public string BrandString { get; private set; }
        public uint Family { get; private set; }
        public uint Model { get; private set; }
        public uint Stepping { get; private set; }

        /// <summary>Null when Ring0 cannot run CPUID.</summary>
        public static CPUID Read()
        {
            // Leaf 0 gives the vendor bytes in EBX, EDX, ECX, and they are passed to text in that
            // order. Later leaves are read without checking their result.
            if (!Ring0.CPUID(0, out _, out uint ebx, out uint ecx, out uint edx))
                return null;
            var id = new CPUID { Vendor = text(ebx, edx, ecx) };

            Ring0.CPUID(1, out uint eax, out _, out _, out _);
            // Extended family (bits 27:20) is added to base family (bits 11:8), and extended model
            // (bits 19:16) goes above base model (bits 7:4). Example: eax 0x000A0655 gives family
            // 6, model 0xA5, stepping 5.
            id.Family = ((eax >> 8) & 0xF) + ((eax >> 20) & 0xFF);
            id.Model = ((eax >> 4) & 0xF) | ((eax >> 12) & 0xF0);
            id.Stepping = eax & 0xF;

            var brand = new StringBuilder();
            // Leaves 0x80000002 to 0x80000004 give 16 bytes each, 48 in all, appended in EAX, EBX,
            // ECX, EDX order. Trim drops the surrounding spaces.
            for (uint i = 0x80000002; i <= 0x80000004; i++)
            {
                Ring0.CPUID(i, out uint a, out uint b, out uint c, out uint d);
                brand.Append(text(a, b, c, d));
            }
            id.BrandString = brand.ToString().Trim();
            return id;
        }

        /// <summary>
        /// Each register gives four characters, low byte first. Zero bytes are skipped, so NUL
        /// padding disappears from the result.
        /// </summary>
        static string text(params uint[] registers)
        {
            var s = new StringBuilder();
            foreach (uint r in registers)
                for (int i = 0; i < 4; i++)
                {
                    char c = (char)((r >> (i * 8)) & 0xFF);
                    if (c != '\0')
                        s.Append(c);
                }
            return s.ToString();
        }
    }
}
