/*
 * Stateless helpers that walk an ASP.NET control tree depth-first, starting at and including the
 * given control, to find controls by ID or type, remove controls of a type, or add focus tracking.
 * Each recursive method stops descending at a control it matches. A separate helper drops repeated
 * stylesheet links from the page head.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Fenrotor.Web.UI.WebControls
{
    public class Util
    {
        /// <summary>
        /// The added script writes the element's id into the __LASTFOCUS field, and the try/catch
        /// keeps it silent when that field is absent.
        /// </summary>
        public static void HookOnFocus(Control currentControl)
        {
            //check if control is a TextBox, DropDownList, ListBox or Button
            if ((currentControl is TextBox) || (currentControl is DropDownList) || (currentControl is ListBox) || (currentControl is Button))
            {
                //add JavaScript code to event handler
                (currentControl as WebControl).Attributes.Add("onfocus", "try{ document.getElementById('__LASTFOCUS').value = this.id } catch(e) {}");
                return;
            }
            if (currentControl.HasControls())
            {
                //recursively call this method for each of currentControl's child controls
                foreach (Control subControl in currentControl.Controls)
                {
                    HookOnFocus(subControl);
                }
            }
        }
        /// <summary>
        /// Returns the first control in pre-order, root included, that is a T and whose ID equals
        /// id by exact, case-sensitive comparison, or null if none matches.
        /// </summary>
        public static T FindControlRecursiveByMatchingType<T>(Control control, string id)
            where T : Control
        {
            if (control == null)
            {
                return null;
            }
            if (control is T && control.ID == id)
            {
                return (T)control;
            }
            foreach (Control child in control.Controls)
            {
                var found = FindControlRecursiveByMatchingType<T>(child, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        /// <summary>
        /// Adds matches to the caller's list, and a match's children are not searched, so a T
        /// nested inside another T is never added.
        /// </summary>
        public static void FindControlsRecursiveByMatchingType<T>(List<T> matchingControls, Control control)
           where T : Control
        {
            if (control == null)
            {
                return;
            }
            if (control is T)
            {
                matchingControls.Add((T)control);
                return;
            }
            foreach (Control child in control.Controls)
            {
                FindControlsRecursiveByMatchingType<T>(matchingControls, child);
            }
        }
        /// <summary>
        /// Removing a match removes its whole subtree, and a matching root with no Parent is kept
        /// while its children are still searched.
        /// </summary>
        public static void RemoveControlsRecursiveByMatchingType<T>(Control control)
            where T : Control
        {
            if (control == null)
            {
                return;
            }
            if (control is T && control.Parent != null)
            {
                control.Parent.Controls.Remove(control);
                return;
            }
            // Runs backwards because each removal shifts later indices down, so a forward loop
            // would skip the control after each removed one.
            for (int i = control.Controls.Count - 1; i >= 0; i--)
            {
                RemoveControlsRecursiveByMatchingType<T>(control.Controls[i]);
            }
        }
        /// <summary>
        /// Find the Control Recursively by ID
        /// http://stackoverflow.com/q/841225/208471
        /// </summary>
        public static Control FindControlRecursive(Control control, string id)
        {
            if (control == null)
            {
                return null;
            }
            if (control.ID == id)
            {
                return control;
            }
            foreach (Control child in control.Controls)
            {
                var found = FindControlRecursive(child, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        /// <summary>
        /// http://forums.asp.net/p/1595211/4244381.aspx
        /// </summary>
        public static void RemoveDuplicateStyleSheets(System.Web.UI.Page page)
        {
            List<string> hrefs = new List<string>();
            List<Control> controlsToRemove = new List<Control>();
            foreach (Control control in page.Header.Controls)
            {
                if (control.GetType() == typeof(System.Web.UI.HtmlControls.HtmlLink))
                {
                    if (hrefs.Contains(((System.Web.UI.HtmlControls.HtmlLink)control).Href))
                        controlsToRemove.Add(control);
                    else
                        hrefs.Add(((System.Web.UI.HtmlControls.HtmlLink)control).Href);
                }
            }
            // Removal happens in a second loop because changing Header.Controls while it is being
            // enumerated would throw.
            foreach (Control control in controlsToRemove)
            {
                page.Header.Controls.Remove(control);
            }
        }
    }
}
