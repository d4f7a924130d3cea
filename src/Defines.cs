/// <summary>
/// Holds a single constant that names this module "CSI".
/// </summary>
internal struct Defines
{
    public const string ModuleName = "CSI";
}
