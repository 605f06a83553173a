/*
 * Extension methods over a tree of GameObjectFolderItem nodes. GetAllGameObjects flattens the tree
 * depth-first into a list of game objects. CleanupList removes non-folder entries whose object no
 * longer resolves in the active scene and keeps their children.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CalteRia.Scene;

namespace CalteRia.Scene
{
    public static class GameObjectFolderHelper
    {
        public static List<GameObject2d> GetAllGameObjects(this ObservableCollection<GameObjectFolderItem> items)
        {
            List<GameObject2d> objects = new List<GameObject2d>();

            foreach (var item in items)
            {
                if (item.IsFolder == false)
                {
                    objects.Add(item.GameObject);
                }

                // Children are visited for folders and object entries alike, so output lists each
                // parent before its children.
                objects.AddRange(GetAllGameObjects(item.Items));
            }

            return objects;
        }

        /// <summary>
        /// Walks backwards and cleans children first. A removed entry's children are spliced into
        /// its old position in the same order; for example, removing B from [A, B(C, D), E] gives
        /// [A, C, D, E]. The inserted children are already cleaned and sit at or after index a, so
        /// the loop does not revisit them. Folder entries are never removed.
        /// </summary>
        public static void CleanupList(this ObservableCollection<GameObjectFolderItem> list)
        {
            for (int a = list.Count - 1; a >= 0; a--)
            {
                var item = list[a];

                CleanupList(item.Items);

                if (item.IsFolder == false && Scene2d.Active.Registry.Resolve(item.GameObjectID) == null)
                {
                    list.RemoveAt(a);

                    int c = 0;
                    foreach (var childItem in item.Items)
                    {
                        list.Insert(a + c, childItem);
                        c++;
                    }
                }
            }
        }
    }
}
