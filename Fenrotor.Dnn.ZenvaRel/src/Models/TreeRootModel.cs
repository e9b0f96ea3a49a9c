/*
 * Adds whole-tree queries to the root node: a pre-order walk collects every descendant except the
 * root itself, and the checked filter runs over that list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Fenrotor.Dnn.ZenvaRel.Models
{
    public class TreeRootModel : TreeNodeModel
    {
        public List<TreeNodeModel> GetAllCheckedNodes()
        {
            var checkedNodes = new List<TreeNodeModel>();
            foreach (var node in GetAllNodes()) {
                if (node.Checked) {
                    checkedNodes.Add(node);
                }
            }
            return checkedNodes;
        }

        public List<TreeNodeModel> GetAllNodes()
        {
            var allNodes = new List<TreeNodeModel>();
            FindAllNodes(allNodes, this);
            return allNodes;
        }

        /// <summary>
        /// Appends each child before its own subtree, so a parent always comes before its children
        /// in the list.
        /// </summary>
        private void FindAllNodes(List<TreeNodeModel> allNodes,
            TreeNodeModel current)
        {
            foreach (var node in current.Nodes) {
                allNodes.Add(node);
                FindAllNodes(allNodes, node);
            }
        }
    }
}
