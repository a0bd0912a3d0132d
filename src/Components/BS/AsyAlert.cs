namespace renrato.Components.BS
{
    /// <summary>VasyAlert under the name that VaInstant uses.</summary>
    public class AsyAlert : renrato.Components.common.VasyAlert
    {
    }
}
