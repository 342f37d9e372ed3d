/// <summary>
/// Holds one constant version string, readable without an instance.
/// </summary>
public class AMMSettings {
  public const string VERSION_NUMBER = "1.6";
}
