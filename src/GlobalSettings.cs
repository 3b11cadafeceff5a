/*
 * Static fields hold a program name and on/off flags that the whole program shares without
 * creating an instance.
 */
namespace ScalesView
{
    class GlobalSettings
    {
        public static string Name = "ScalesView BK/2/Stndr";
        public static bool isProgName100 = false;

        /// <summary>
        /// By default TCP and P100 start off, while BK, P2 and Stndrt start on.
        /// </summary>
        public static bool isTCP_En = false;
        public static bool isP100_En = false;
        public static bool isBK_En = true;
        public static bool isP2_En = true;
        public static bool isStndrt_En = true;


        public GlobalSettings()
        {
             
        }
    }
}
