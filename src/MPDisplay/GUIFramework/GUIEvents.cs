/*
 * Delegates for GUIBase's failure event and its button-action event.
 */
namespace MPDisplay.GUIFramework {
    using global::MPDisplay.API;

    public delegate void GUIExceptionEvent(object sender);

    public delegate void GUIMessageEvent(object sender, MPMessage message);
}
