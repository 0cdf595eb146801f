/*
 * Lists the sources a configured OCI field can take its value from when item fields are built.
 */
namespace Plugin.OciPunchOut;

public enum EvvilixFieldTarget
{
    EvvilixOrderLine = 0,
    Article = 1,
    Static = 2,
    Customer = 3
}
