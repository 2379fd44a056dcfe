// Stand-in for the Guardant dongle API: no key is ever present.
namespace Guardant
{
    public static class GrdApi
    {
        public const int Ok = 0;
        public const int NoKeyFound = 7;

        /// <summary>
        /// Looks for a dongle that answers to the product code; always NoKeyFound here.
        /// </summary>
        public static int Find(uint productCode)
        {
            return NoKeyFound;
        }
    }
}
