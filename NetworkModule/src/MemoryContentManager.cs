using System;

namespace NetworkModule
{
    /// <summary>
    /// Memory parameter contents manager
    /// </summary>
    public class MemoryContentManager
    {
        /// <summary>
        /// Find corresponding memory type for give buffer
        /// </summary>
        /// <param name="maptype">suspect content type</param>
        /// <param name="buffer">memory content</param>
        /// <returns></returns>
        public static MemoryContentAnalyzer Find(UInt32 maptype, byte[] buffer)
        {
            MemoryContentAnalyzer analyzer = null;
            // Only the two known map types are handled. Any other type, or a buffer that fails
            // analysis, returns null, so callers must check for null.
            if (maptype == Memory_EEPROM_2PAGE.MAP_TYPE)
            {
                analyzer = new NetworkModule.Memory_EEPROM_2PAGE(buffer);
                if (!analyzer.Analyze())
                    analyzer = null;
            }
            else if (maptype == Memory_EEPROM_1PAGE_Reverse.MAP_TYPE)
            {
                analyzer = new NetworkModule.Memory_EEPROM_1PAGE_Reverse(buffer);
                if (!analyzer.Analyze())
                    analyzer = null;
            }

            return analyzer;
        }
    }
}
