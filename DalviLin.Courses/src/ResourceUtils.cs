namespace DalviLin.Courses {
   using System.Collections.Generic;
   using System.Xml;

   public static class ResourceUtils {

      /// <summary>
      /// The title of an outline node, after its index ("2.3 Routers") when includeIndex is set
      /// and the node has one.
      /// </summary>
      public static string GetResourceTitleEx(XmlNode node, bool includeIndex) {
         string title = node.Attributes["title"] != null ? node.Attributes["title"].Value : string.Empty;
         if (includeIndex && node.Attributes["index"] != null)
            title = node.Attributes["index"].Value + " " + title;
         return title.Trim();
      }
   }

   /// <summary>
   /// The titles the resource buttons show, kept per node of the outline loaded last.
   /// </summary>
   public static class ResourceTreeItem {

      static readonly Dictionary<XmlNode, string> Titles = new Dictionary<XmlNode, string>();

      internal static string GetTitle(XmlNode node) {
         lock (Titles) {
            string title;
            if (!Titles.TryGetValue(node, out title))
               Titles[node] = title = ResourceUtils.GetResourceTitleEx(node, true);
            return title;
         }
      }

      /// <summary>
      /// Drops the titles of the previous outline when another is loaded.
      /// </summary>
      public static void ClearCache() {
         lock (Titles)
            Titles.Clear();
      }
   }
}
