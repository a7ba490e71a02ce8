/*
 * Both InitializeEvents and OnEvent have empty bodies, so calling them does nothing.
 */

namespace Offers
{
    internal static class OfferEventManager
    {
        public static void InitializeEvents()
        {

        }

        private static void OnEvent(string identifier)
        {
        }
    }
}
