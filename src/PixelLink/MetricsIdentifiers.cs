/*
 * Event type names passed to the metrics service.
 */
namespace PixelLink
{
    public static class MetricsIdentifiers
    {
        public const string k_typePurchase = "Purchase";
    }
}
