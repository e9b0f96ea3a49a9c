/*
 * Builds a tree of nodes for a client-side tree view and serializes it to JSON under the view's
 * property names. Add and Remove keep each child's ParentNode in step with its parent's Nodes
 * list. Index, Prev, Next and the insert methods depend on that link, so children put straight
 * into Nodes lack it. ParentNode is not serialized, which keeps the JSON free of cycles, and it
 * comes back null after deserialization.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenrotor.Dnn.ZenvaRel.Models
{
    /// <summary>
    /// IsReference makes Json.NET write $id and $ref markers, so a node reached twice is emitted
    /// once and referenced after that.
    /// </summary>
    [JsonObject(IsReference = true)]
    public class TreeNodeModel
    {
        public TreeNodeModel()
        {
            // Starts every node with an empty list so Add and the recursive walks work on a fresh
            // node.
            Nodes = new List<TreeNodeModel>();
        }

        public TreeNodeModel(string text, string value)
            : this()
        {
            Text = text;
            Value = value;
        }

        [JsonProperty("spriteCssClass")]
        public string IconClass { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("url")]
        public string NavigateUrl { get; set; }

        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Target and Attributes carry no JsonProperty, so they serialize under their C# names.
        /// </summary>
        public string Target { get; set; }

        [JsonProperty("selected")]
        public bool Selected { get; set; }

        [JsonProperty("expanded")]
        public bool Expanded { get; set; }

        [JsonProperty("checkable")]
        public bool Checkable { get; set; }

        [JsonProperty("checked")]
        public bool Checked { get; set; }

        public Dictionary<string, string> Attributes { get; set; }

        [JsonIgnore]
        public TreeNodeModel ParentNode { get; set; }

        [JsonProperty("items")]
        public List<TreeNodeModel> Nodes { get; set; }

        [JsonIgnore]
        public TreeNodeModel Prev
        {
            get
            {
                if (ParentNode != null && Index > 0)
                    return ParentNode.Nodes[Index - 1];
                return null;
            }
        }

        [JsonIgnore]
        public TreeNodeModel Next
        {
            get
            {
                if (ParentNode != null && Index + 1 < ParentNode.Nodes.Count)
                    return ParentNode.Nodes[Index + 1];
                return null;
            }
        }

        /// <summary>
        /// Finds this node's position with a linear IndexOf over the parent's list, and a node
        /// without a parent reports 0. Being public and not ignored, it is also written to the
        /// JSON.
        /// </summary>
        public int Index
        {
            get
            {
                if (ParentNode != null)
                    return ParentNode.Nodes.IndexOf(this);
                return 0;
            }
        }

        /// <summary>
        /// Puts node at this node's current index and pushes this node one place on: index 2 gives
        /// node 2 and this node 3. Without a parent nothing is inserted, but node's ParentNode is
        /// still set to null.
        /// </summary>
        public void InsertBefore(TreeNodeModel node)
        {
            if (ParentNode != null)
                this.ParentNode.Nodes.Insert(Index, node);
            node.ParentNode = ParentNode;
        }

        public void InsertAfter(TreeNodeModel node)
        {
            if (ParentNode != null)
                this.ParentNode.Nodes.Insert(Index + 1, node);
            node.ParentNode = ParentNode;
        }

        public void Add(TreeNodeModel node)
        {
            this.Nodes.Add(node);
            node.ParentNode = this;
        }


        /// <summary>
        /// Clears the link even when node is not a child, in which case the list is left unchanged.
        /// </summary>
        public void Remove(TreeNodeModel node)
        {
            node.ParentNode = null;
            this.Nodes.Remove(node);
        }

        /// <summary>
        /// Sets Expanded on every descendant, depth first, and leaves this node itself as it was.
        /// </summary>
        public void ExpandChildNodes()
        {
            foreach (var childNode in this.Nodes) {
                childNode.Expanded = true;
                childNode.ExpandChildNodes();
            }
        }

        /// <summary>
        /// Follows ParentNode links up to the root, expanding each ancestor but not this node.
        /// </summary>
        public void ExpandAllAncestorNodes()
        {
            var node = this.ParentNode;
            while (node != null) {
                node.Expanded = true;
                node = node.ParentNode;
            }
        }

        /// <summary>
        /// Searches the descendants depth first in pre-order with ordinal string equality and never
        /// checks this node's own Value. The first match wins, so with duplicate values the one
        /// earliest in that order is returned.
        /// </summary>
        public TreeNodeModel FindByValue(string value)
        {
            foreach (var node in this.Nodes) {
                if (node.Value == value) {
                    return node;
                }
                var match = node.FindByValue(value);
                if (match != null) {
                    return match;
                }
            }
            return null;
        }
    }
}
