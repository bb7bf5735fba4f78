/*
 * Static settings for Cer: minimum level 0, 250 buffer slots, and the context-only capture flag
 * off.
 */
namespace com.priverix.bugtale.agent
{
    class Conf
    {
        public static readonly int cMLL;
        public static readonly int cMMC;
        public static readonly bool cPTL;
        
        static Conf()
        {
            
            cMLL = 0;
            cMMC = 250;
            cPTL = false;
            
        }
    }
}
