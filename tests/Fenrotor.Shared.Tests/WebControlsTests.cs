/*
 * Builds a panel that holds a second panel with a Label and a TextBox, then checks the Util
 * helpers that search the control tree by ID and by type, and that remove every control of one
 * type.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Web.UI.WebControls;
using Xunit;

public class WebControlsTests
{
    [Fact]
    public void ControlsAreFoundAndRemovedThroughTheTree()
    {
        var root = new Panel();
        var inner = new Panel { ID = "inner" };
        root.Controls.Add(inner);
        inner.Controls.Add(new Label { ID = "name" });
        inner.Controls.Add(new TextBox { ID = "name2" });

        Assert.Same(inner.Controls[0], Util.FindControlRecursive(root, "name"));
        // The ID belongs to the Label, so asking for a TextBox with that ID finds nothing.
        Assert.Null(Util.FindControlRecursiveByMatchingType<TextBox>(root, "name"));
        var labels = new List<Label>();
        Util.FindControlsRecursiveByMatchingType(labels, root);
        Assert.Single(labels);

        Util.RemoveControlsRecursiveByMatchingType<Label>(root);
        Assert.Null(Util.FindControlRecursive(root, "name"));
        Assert.NotNull(Util.FindControlRecursive(root, "name2"));
    }
}
