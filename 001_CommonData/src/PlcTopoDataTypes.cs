/*
 * Models a tree of nodes: each PlcNodeChild links to its parent through ParentNode and answers
 * ancestry questions by walking that chain upward. PlcTopo is a dictionary of nodes that also
 * keeps PlcTree and six Level dictionaries, and its constructor prepares sorted LINQ views over
 * the values of itself and each of these. The views are deferred, so every enumeration sorts
 * whatever the dictionaries hold at that moment, and changing a dictionary while enumerating its
 * view throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace CommonData
{
    public class PlcNodeChild
    {
        public string DeviceSerialNumber = "";
        public string NodeId = "";
        public string ParentNodeId = "";
        public string ServerId = "";
        public uint StatusBits = 0;
        public string StatusBitsFormatted = "";
        public uint FirstContact = 0;
        public DateTime? FirstContactDt = null;
        public uint LastContact = 0;
        public DateTime? LastContactDt = null;
        public uint ComQuality = 0;
        public Color? groupColor = null;
        public Color? defaultBackgroundColor = null;
        public int x = 0;
        public int y = 0;

        public PlcNodeChild ParentNode = null;

        /// <summary>
        /// Walks from the child's parent up to the root and reports whether any ancestor has this
        /// node's NodeId; matching is by NodeId, not reference, and a node never counts as its own
        /// parent. Example: with C under B under A, A.IsParentOf(C) is true and C.IsParentOf(A) is
        /// false.
        /// </summary>
        public bool IsParentOf(PlcNodeChild child)
        {
            bool rc = false;
            PlcNodeChild inspectNode = child.ParentNode;

            while (inspectNode != null)
            {
                if (this.NodeId == inspectNode.NodeId)
                {
                    rc = true;
                }
                inspectNode = inspectNode.ParentNode;
            }

            return rc;
        }

        /// <summary>
        /// Mirror of IsParentOf that starts from this node's own parent, so A.IsChildOf(B) always
        /// equals B.IsParentOf(A).
        /// </summary>
        public bool IsChildOf(PlcNodeChild parent)
        {
            bool rc = false;
            PlcNodeChild inspectNode = this.ParentNode;

            while (inspectNode != null)
            {
                if (parent.NodeId == inspectNode.NodeId)
                {
                    rc = true;
                }
                inspectNode = inspectNode.ParentNode;
            }

            return rc;
        }

        public Dictionary<string, PlcNodeChild> NodeList = new Dictionary<string, PlcNodeChild>();
    }


    public class PlcTopo : Dictionary<string, PlcNodeChild>
    {
        /// <summary>
        /// Field initializers run before this body, so every dictionary already exists. Each query
        /// captures the Values of the dictionary present now, so fill and clear PlcTree and the
        /// Level dictionaries in place; assigning a new dictionary to one of those fields leaves
        /// its query reading the old one.
        /// </summary>
        public PlcTopo()
        {
            this.FlatListSidQuery = from child in this.Values orderby child.ServerId ascending select child;
            this.topquery = from child in PlcTree.Values orderby child.NodeId ascending select child;
            this.level02query = from child in Level02.Values orderby child.ParentNodeId ascending select child;
            this.level03query = from child in Level03.Values orderby child.ParentNodeId ascending select child;
            this.level04query = from child in Level04.Values orderby child.ParentNodeId ascending select child;
            this.level05query = from child in Level05.Values orderby child.ParentNodeId ascending select child;
            this.level06query = from child in Level06.Values orderby child.ParentNodeId ascending select child;
            this.level07query = from child in Level07.Values orderby child.ParentNodeId ascending select child;
        }

        public IEnumerable<PlcNodeChild> FlatListSidQuery = null;

        public IEnumerable<PlcNodeChild> topquery = null;
        public IEnumerable<PlcNodeChild> level02query = null;
        public IEnumerable<PlcNodeChild> level03query = null;
        public IEnumerable<PlcNodeChild> level04query = null;
        public IEnumerable<PlcNodeChild> level05query = null;
        public IEnumerable<PlcNodeChild> level06query = null;
        public IEnumerable<PlcNodeChild> level07query = null;

        public Dictionary<string, PlcNodeChild> PlcTree = new Dictionary<string, PlcNodeChild>();

        public Dictionary<string, PlcNodeChild> Level02 = new Dictionary<string,PlcNodeChild>();
        public Dictionary<string, PlcNodeChild> Level03 = new Dictionary<string, PlcNodeChild>();
        public Dictionary<string, PlcNodeChild> Level04 = new Dictionary<string, PlcNodeChild>();
        public Dictionary<string, PlcNodeChild> Level05 = new Dictionary<string, PlcNodeChild>();
        public Dictionary<string, PlcNodeChild> Level06 = new Dictionary<string, PlcNodeChild>();
        public Dictionary<string, PlcNodeChild> Level07 = new Dictionary<string, PlcNodeChild>();
    }
}
