/*
 * Bundles a client's configuration into one object: general user and UI settings, help and
 * learning content, custom menus, and a flag named DisableCentre.
 */
namespace CaltaVex.Models.Server.RESTful
{
  public class ClientConfigResponse
  {
    public Server.General.UserConfig UserConfig { get; set; }
    public ClientHelpPage HelpPage { get; set; }
    public Server.General.ClientUISetting UISetting { get; set; }
    public bool DisableCentre { get; set; }
    //For Client Learning distributation
    public Server.Learnings.LearningCategory[] LearningTabs { get; set; }
    //For Custom Client Menus
    public Server.General.ClientMenus CustomMenus { get; set; }
    /// <summary>
    /// Each entry pairs a UI name token with its string value.
    /// </summary>
    public TokenValuePair<Interface.UiNameToken, string>[] UiNameSet { get; set; }
  }
}
