namespace Fenrotor.Dnn.DrameLor
{
    /// <summary>The keys of the module's controls in its definition.</summary>
    public static class ControlKeys
    {
        /// <summary>The edit control (EditorView.ascx).</summary>
        public const string EditorView = "EditorView";
    }
}
