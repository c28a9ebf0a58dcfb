namespace MPDisplay.GUIFramework.GUI.Settings {
    /// <summary>
    /// Where the window is placed on the screen, from the display settings.
    /// </summary>
    public static class GUISettings {
        public static int GUIOffsetX { get; set; }

        public static int GUIOffsetY { get; set; }
    }
}
