namespace ScalesView.Properties
{
    /// <summary>
    /// Images of the splash window (Syrifen_K) and of the main menu (S50, A50, H50), read from
    /// Resources.resx.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("ScalesView.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap Syrifen_K
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Syrifen_K"))); }
        }

        internal static global::System.Drawing.Bitmap S50
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("S50"))); }
        }

        internal static global::System.Drawing.Bitmap A50
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("A50"))); }
        }

        internal static global::System.Drawing.Bitmap H50
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("H50"))); }
        }
    }
}
