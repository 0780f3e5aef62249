/*
 * Builds Word bookmark names from tree nodes and reuses a node's stored name when it already has
 * one.
 */
using System;
using System.Text.RegularExpressions;
using WordAddInBase.Tree;

namespace WordAddInBase
{
    public static class BookmarkUtil
    {
        private static string Filter(string s)
        {
            Regex reg = new Regex(@"[&@\s\\/,\.\(\)\[\]\+\-\*]");
            return reg.Replace(s, "");
        }

        public static string EncodeBookmark(AsyncTreeNode node, AsyncTreeNode parentNode, string tag)
        {
            if (!String.IsNullOrEmpty(node.BookmarkName))
                return node.BookmarkName;
            // With no parentNode given, the node's own tree parent supplies the alias prefix.
            string pname = parentNode == null ? ((AsyncTreeNode)node.Parent).NodeAlias : parentNode.NodeAlias;
            pname = pname.Replace("-", "_");
            // Filter does not strip this prefix, so it stays and the name no longer starts with a
            // digit.
            if (Char.IsDigit(pname[0]))
                pname = @"（）" + pname;
            pname = Filter(pname);
            if (pname.Length > 25)
            {
                pname = pname.Substring(0, 25);
            }
            // Example: parent alias "ab", tag "T", node alias "x" and no parentNode give
            // "ab_T_x_1".
            int count = parentNode == null ? 1 : parentNode.ImportCount;
            return pname + "_" + tag + "_" + node.NodeAlias + "_" + count;
        }
    }
}
