namespace DevExpress.UserSkins {
    /// <summary>
    /// The client's own skin. Program registers the assembly that holds this class with
    /// SkinManager.Default.RegisterAssembly, which makes the skin name "CyterenBezier" known.
    /// </summary>
    public class CyterenBezier {
    }
}
