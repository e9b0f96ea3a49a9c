/*
 * Builds the wiki's topic index as a tree for the current page and publishes it as JSON on a panel
 * attribute for client script. It also saves drag-and-drop reordering posted back from that script
 * and answers previous/next-topic requests from another module. Page_Init finds the wiki module on
 * this tab, loads its cached sorted topic indices and builds TreeRoot recursively, marking the
 * topic named in the query string. The drop handler and the communication handler both search that
 * same TreeRoot by topic ID string, so they rely on Page_Init having built it during the same
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Communications;
using DotNetNuke.Services.ClientCapability;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Client.ClientResourceManagement;
using Newtonsoft.Json;
using Fenrotor.Business.Fenrotor.ZenvaRel;
using Fenrotor.Dnn.ZenvaRel.Models;
using Globals = DotNetNuke.Common.Globals;
using Fenrotor.Data.Dnn;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.ZenvaRel
{
    public class WikiIndexView : WikiPortalModuleBase, IActionable, IModuleListener
    {
        /// <summary>
        /// The first module on the current tab with the wiki definition; stays null when none
        /// matches, and then Page_Init builds no tree.
        /// </summary>
        ModuleInfo wikiModule;

        protected UpdatePanel UpdatePanel1;
        protected Panel IndexPanel;
        /// <summary>
        /// These three hidden fields hold the dragged topic ID, the target topic ID and the drop
        /// position ("before", "after" or "inside"), which IndexDroppedLinkButton_Click reads on
        /// postback.
        /// </summary>
        protected HiddenField IndexSourceIDHiddenField;
        protected HiddenField IndexDestinationIDHiddenField;
        protected HiddenField IndexDropPositionHiddenField;
        protected LinkButton IndexDroppedLinkButton;
        protected Panel Panel1;
                
        /// <summary>
        /// Rebuilt from the database on every request, including postbacks, so node values are
        /// always topic IDs as strings.
        /// </summary>
        public TreeRootModel TreeRoot { get; set; }

        protected void Page_Init(object sender, EventArgs e)
        {
            TreeRoot = new TreeRootModel();
                       
            var modules = new ModuleController().GetModulesByDefinition(PortalId, WikiConfig.ModuleDefinitionName).Cast<ModuleInfo>().ToList();
            // Only the first matching module is used; later matches on the same tab are ignored.
            foreach (var module in modules)
                if (module.TabID == TabId)
                {
                    wikiModule = module;
                    break;
                }
            if (wikiModule != null)
            {
                int? currentTopicID = null;
                // The topic ID comes in its optimized query form and is parsed back to an int; a
                // value that parses to a non-number is ignored.
                int parsedTopicID;
                if (int.TryParse(Util.ParseOptimizedQueryValue(Request.QueryString[WikiParameters.TopicIdQueryStringParameterName]), out parsedTopicID))
                    currentTopicID = parsedTopicID;

                var topicIndices = new TopicController().GetCachedSortedActiveTopicIndices(wikiModule.ModuleID);

                // Non-editors see only published topics, and because CreateNodeStructure reaches
                // children only through their parent, children of an unpublished topic vanish with
                // it.
                if (!IsEditable)
                    topicIndices = topicIndices.Where(iv => iv.Published).ToList();
                
                // Passing null as the parent topic starts the recursion at the topics with no
                // ParentTopicID.
                CreateNodeStructure(topicIndices, null, null, currentTopicID);

                // With no topic requested, the first root node is expanded so the index does not
                // open fully collapsed.
                if (!currentTopicID.HasValue && TreeRoot.Nodes.Count > 0)
                    TreeRoot.Nodes[0].Expanded = true;

                // Json.NET skips reference loops and, with Objects handling, writes $id/$ref
                // markers for repeated objects, so the client script has to resolve those markers.
                IndexPanel.Attributes[WikiParameters.TreeRootAttribute] = JsonConvert.SerializeObject(TreeRoot.Nodes, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, PreserveReferencesHandling = PreserveReferencesHandling.Objects });
                // Lowercased so the attribute reads "true" or "false" for the script.
                IndexPanel.Attributes[WikiParameters.EditableAttribute] = IsEditable.ToString().ToLower();

                var cap = ClientCapabilityProvider.CurrentClientCapability;
                // Phones get the mobile class; tablets keep the desktop layout.
                if (cap.IsMobile&&!cap.IsTablet)
                {
                    IndexPanel.CssClass += " mobile";
                }
            }                  
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            ClientResourceManager.RegisterScript(Page, "~/DesktopModules/ZenvaRel/js/wiki.js");
            ClientResourceManager.RegisterStyleSheet(Page, "~/DesktopModules/ZenvaRel/css/wiki.css");
            ClientResourceManager.RegisterStyleSheet(Page, "~/DesktopModules/ZenvaRel/css/WikiIndexView.css");
            ClientResourceManager.RegisterScript(Page, "~/DesktopModules/ZenvaRel/js/WikiIndexView.js");
            // The file name carries the portal culture, for example jquery.translate-en-US.js for
            // culture code en-US.
            ClientResourceManager.RegisterScript(Page, "~/DesktopModules/ZenvaRel/js/jquery.translate-" + PortalSettings.CultureCode + ".js");
            ClientResourceManager.RegisterScript(Page, "~/DesktopModules/ZenvaRel/js/i18n/grid.locale-" + PortalSettings.CultureCode + ".js");           
        }

        /// <summary>
        /// Adds the direct children of parentTopic (roots when it is null) under parent, in the
        /// list's own order, and recurses depth-first into each child. Each level rescans the whole
        /// list, and a topic whose ParentTopicID matches no topic in the list is never reached.
        /// </summary>
        private void CreateNodeStructure(List<TopicIndex> topics, TopicIndex parentTopic, TreeNodeModel parent, int? currentTopicID)
        {                    
            if (topics != null && topics.Count() > 0)
            {
                List<TopicIndex> imTopics;

                if (parentTopic == null)
                    imTopics = topics.FindAll(c => !c.ParentTopicID.HasValue);
                else
                    imTopics = topics.FindAll(c => c.ParentTopicID.HasValue && c.ParentTopicID == parentTopic.TopicID);

                foreach (var c in imTopics)
                {
                    var node = new TreeNodeModel(ContentLocale.GetValue(c.Name), c.TopicID.ToString());

                    // In edit mode the link uses the plain topic ID, appended with "?" or "&"
                    // depending on whether NavigateURL already returned a query string.
                    if (Globals.IsEditMode())
                    {
                        node.NavigateUrl = Globals.NavigateURL(string.Empty);

                        if (node.NavigateUrl.Contains("?"))
                            node.NavigateUrl += "&";
                        else
                            node.NavigateUrl += "?";

                        node.NavigateUrl += WikiParameters.TopicIdQueryStringParameterName + "=" + c.TopicID.ToString();
                    }
                    else
                    {

                        // Enabled topics link by their optimized URL value, built from the topic
                        // ID and UrlName, or Name when UrlName is empty in the content locale; a
                        // theme ID on the current request is carried into the link.
                        if (c.Enabled)
                        {
                            var pItems = new List<string> { WikiParameters.TopicUrlNameQueryStringParameterName + "=" + Server.UrlEncode(Util.OptimizeQueryValue(c.TopicID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(c.UrlName)) ? ContentLocale.GetValue(c.Name) : ContentLocale.GetValue(c.UrlName))) };

                            if (!string.IsNullOrEmpty(Request.QueryString[WikiParameters.ThemeIDQueryStringParameterName]))
                                pItems.Add(WikiParameters.ThemeIDQueryStringParameterName + "=" + HttpUtility.UrlEncode(Request.QueryString[WikiParameters.ThemeIDQueryStringParameterName]));

                            node.NavigateUrl = Globals.NavigateURL(string.Empty, pItems.ToArray());
                        }
                        else
                        {
                            // A disabled topic links to its first enabled direct child in list
                            // order; when there is none, NavigateUrl is left unset.
                            var firstPublished = topics.Where(t => t.ParentTopicID.HasValue && t.ParentTopicID == c.TopicID && t.Enabled).FirstOrDefault();
                            if (firstPublished != null)
                            {
                                var pItems = new List<string> { WikiParameters.TopicUrlNameQueryStringParameterName + "=" + Server.UrlEncode(Util.OptimizeQueryValue(firstPublished.TopicID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(firstPublished.UrlName)) ? ContentLocale.GetValue(firstPublished.Name) : ContentLocale.GetValue(firstPublished.UrlName))) };

                                if (!string.IsNullOrEmpty(Request.QueryString[WikiParameters.ThemeIDQueryStringParameterName]))
                                    pItems.Add(WikiParameters.ThemeIDQueryStringParameterName + "=" + HttpUtility.UrlEncode(Request.QueryString[WikiParameters.ThemeIDQueryStringParameterName]));

                                node.NavigateUrl = Globals.NavigateURL(string.Empty, pItems.ToArray());
                            }
                        }
                    }

                    // Every node starts with the index icon; a parent is switched to the folder
                    // icon when its first child is attached.
                    node.ImageUrl = Page.ResolveUrl(wiki_ascx.IndexIconUrl);
                    node.Value = c.TopicID.ToString();

                    if (parent != null)
                    {
                        parent.Add(node);
                        parent.ImageUrl = Page.ResolveUrl(wiki_ascx.IndexFolderIconUrl);
                    }                        
                    else
                        TreeRoot.Add(node);
                                        
                    // The node is attached to its parent before this step, so
                    // ExpandAllAncestorNodes can walk up and open the whole path to the selected
                    // topic.
                    if (currentTopicID.HasValue && c.TopicID == currentTopicID.Value)
                    {                        
                        node.Selected = true;
                        node.Expanded = true;
                        node.ExpandAllAncestorNodes();
                    }
                    else
                        node.Expanded = c.Expanded;

                    // Recursion happens after attaching, so deeper selected nodes can reach this
                    // node as an ancestor.
                    CreateNodeStructure(topics, c, node, currentTopicID);                                       
                }                           
            }                     
        }

        /// <summary>
        /// Moves the dragged node within TreeRoot, renumbers DisplayOrder for the affected
        /// siblings, saves the moved topic, then re-serializes the tree so the client sees the new
        /// order.
        /// </summary>
        protected void IndexDroppedLinkButton_Click(object sender, EventArgs e)
        {
            var source = TreeRoot.FindByValue(IndexSourceIDHiddenField.Value);
            var destination = TreeRoot.FindByValue(IndexDestinationIDHiddenField.Value);
            var dropPosition = IndexDropPositionHiddenField.Value;
            var tc = new TopicController();
            
            if (destination != null && source != destination)
            {
                //sourche node is topic
                var sit = tc.GetTopic(int.Parse(source.Value));
                //destination node is topic
                var dit = tc.GetTopic(int.Parse(destination.Value));

                // The move is refused silently, before any tree or database change, when the user
                // lacks move access to the dragged topic.
                if (!Global.HasMoveTopicAccess(wikiModule.ModuleID, sit.TopicID, UserInfo))
                    return;

                // The node is detached from its old parent before it is inserted at its new place,
                // so it never appears twice.
                if (source.ParentNode != null)
                    source.ParentNode.Remove(source);

                // Before and after drops make the dragged topic a sibling of the target, sharing
                // the target's parent.
                if (dropPosition == "before" || dropPosition == "after")
                {
                    //set the dropped node's parent to be the destination node's parent
                    sit.ParentTopicID = dit.ParentTopicID;

                    if (dropPosition == "before")
                        destination.InsertBefore(source);
                    else if(dropPosition == "after")
                        destination.InsertAfter(source);
                            
                    
                    //set dislay order
                    var parent = source.ParentNode == null ? TreeRoot : source.ParentNode;

                    // code for lower half :
                    if (source.Index <= ((parent.Nodes.Count) / 2))
                    {
                        // get the sibling just foolowing the dropped item
                        if (source.Index < parent.Nodes.Count - 1)
                        {
                            // Lower half: the dragged topic takes one less than its following
                            // sibling, then preceding siblings count down from it. Example:
                            // [A,B,S,C] with C at 10, S at index 2 <= 4/2, gives S=9, B=8, A=7.
                            var nit = tc.GetTopic(int.Parse(parent.Nodes[source.Index + 1].Value));
                            sit.DisplayOrder = nit.DisplayOrder - 1;
                        }
                        else
                            sit.DisplayOrder = 0;
                       
                        
                        var count = 0;
                        for (var i = source.Index - 1; i >= 0; i--)
                        {
                            var pit = tc.GetTopic(int.Parse(parent.Nodes[i].Value));
                            pit.DisplayOrder = sit.DisplayOrder - (count += 1);
                            pit.UpdateDate = DateTime.UtcNow;
                            tc.Update(pit);
                        }
                    }
                    // code for upper half :
                    else
                    {
                        // get the sibling just preceding the dropped item
                        if (source.Index > 0)
                        {
                            // Upper half: the dragged topic takes one more than its preceding
                            // sibling, then following siblings count up from it. Example:
                            // [A,B,C,S,D] with C at 4, S at index 3 > 5/2, gives S=5, D=6. Only
                            // the side nearer the list's end is rewritten.
                            var pit = tc.GetTopic(int.Parse(parent.Nodes[source.Index - 1].Value));
                            sit.DisplayOrder = pit.DisplayOrder + 1;
                        }
                        else
                            sit.DisplayOrder = 0;

                        var count = 0;
                        for (var i = source.Index + 1; i < parent.Nodes.Count; i++)
                        {
                            var nit = tc.GetTopic(int.Parse(parent.Nodes[i].Value));
                            nit.DisplayOrder = sit.DisplayOrder + (count += 1);
                            nit.UpdateDate = DateTime.UtcNow;
                            tc.Update(nit);
                        }
                    }
                }
                else if (dropPosition == "inside")
                {
                    //set dropped node's parent to be dropped on node
                    sit.ParentTopicID = dit.TopicID;                    
                    // An inside drop appends the node as the target's last child, so its order is
                    // placed just after the previous last child.
                    destination.Add(source);
                    destination.ExpandChildNodes();

                    //set display order after the previous sibling
                    if (source.Index > 0)
                    {
                        var pit = tc.GetTopic(int.Parse(source.ParentNode.Nodes[source.Index - 1].Value));
                        sit.DisplayOrder = pit.DisplayOrder + 1;
                    }
                    else
                        sit.DisplayOrder = 0;
                }

                // The dragged topic is saved last, after any sibling updates, with a UTC update
                // date.
                source.ExpandAllAncestorNodes();
                sit.UpdateDate = DateTime.UtcNow;
                tc.Update(sit);

                // The move is already saved, so a notification failure goes to DNN exception
                // processing instead of undoing or aborting it.
                try
                {
                    Global.NotifyTopicUpdated(wikiModule, sit);
                }
                catch (Exception ex) //Module failed to load
                {
                    Exceptions.ProcessModuleLoadException(this, ex, false);
                }

                // Re-serialized with the same settings as Page_Init so the client receives the
                // moved tree.
                IndexPanel.Attributes[WikiParameters.TreeRootAttribute] = JsonConvert.SerializeObject(TreeRoot.Nodes, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, PreserveReferencesHandling = PreserveReferencesHandling.Objects });
            }
        }

        #region IActionable

        /// <summary>
        /// No module menu actions are offered; the collection is always empty.
        /// </summary>
        public DotNetNuke.Entities.Modules.Actions.ModuleActionCollection ModuleActions
        {
            get
            {
                var Actions = new DotNetNuke.Entities.Modules.Actions.ModuleActionCollection();

                return Actions;
            }
        }

        #endregion

        #region IModuleListener

        /// <summary>
        /// Answers requests only from the index proxy view sender. e.Value comes in as the current
        /// topic ID and goes out as the previous or next topic ID in depth-first reading order of
        /// TreeRoot, or 0 when there is none.
        /// </summary>
        public void OnModuleCommunication(object s, ModuleCommunicationEventArgs e)
        {
            if (e.Sender == WikiParameters.ModuleCommunicationSenderIndexProxyView)
            {
                if (e.Target == WikiParameters.ModuleCommunicationTargetPrevTopic)
                {
                    var topicID = (int)e.Value;                    

                    var node = TreeRoot.FindByValue(topicID.ToString());

                    //first float up to see the prev has node
                    if (node != null && node.Prev != null)
                    {                        
                        //if the prev doesn't have node, then just the prev is returned and navigated
                        if (node.Prev.Nodes.Count == 0)
                        {
                            // A previous sibling without children is itself the previous topic.
                            e.Value = int.Parse(node.Prev.Value);
                            return;
                        }
                        else
                        {
                            var descendant = node.Prev;
                            // Otherwise the walk descends through the last child at each level to
                            // the deepest last descendant. Example: for A{A1,A2{X}},B the topic
                            // before B is X.
                            for (var child = descendant.Nodes; child.Count >0; child = child[child.Count - 1].Nodes)
                            {
                                descendant = child[child.Count - 1];
                                if (descendant.Nodes.Count <= 0)
                                    break;
                            }
                                
                            
                            e.Value = int.Parse(descendant.Value);
                            return;
                        }
                    }                                        
                    //if the node doesn't have prev and it is the first node
                    else if (node != null && node.ParentNode != null && node.ParentNode.GetType() != typeof(TreeRootModel))
                    {
                        e.Value = int.Parse(node.ParentNode.Value);
                        return;
                    }

                    //if all conditions failed jsut return 0, sanity
                    e.Value = 0;
                }
                else if (e.Target == WikiParameters.ModuleCommunicationTargetNextTopic)
                {
                    var topicID = (int)e.Value;

                    var node = TreeRoot.FindByValue(topicID.ToString());

                    //if the current node has child, return the child
                    if (node != null && node.Nodes.Count > 0)
                    {                                                  
                        // Reading order visits children first, so the first child is next.
                        e.Value = int.Parse(node.Nodes[0].Value);
                        return;
                    }
                    //if the node doesn't have child and has the next, return the next, which means goes after childs
                    else if (node != null && node.Next != null)
                    {                        
                        e.Value = int.Parse(node.Next.Value);
                        return;
                    }
                    //float up to the branch to find the next
                    else if (node != null && node.ParentNode != null && node.ParentNode.GetType() != typeof(TreeRootModel))
                    {                       
                        // A last child with no children climbs its ancestors until one has a next
                        // sibling. Example: for A{A1,A2{X}},B the topic after X climbs to A2, then
                        // A, and returns B.
                        var parent = node.ParentNode;
                        while (parent.Next == null)
                        {
                            if (parent.ParentNode == null)
                                break;
                            
                            parent = parent.ParentNode;
                        }

                        if (parent.Next != null)
                        {
                            e.Value = int.Parse(parent.Next.Value);
                            return;
                        }
                       
                        //if not return 0
                        e.Value = 0;
                        return;
                    }

                    //if all conditions failed jsut return 0, sanity
                    e.Value = 0;
                }
            }
        }

        #endregion
    }
}
