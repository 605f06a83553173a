/*
 * Lists a directory's visible subfolders and files for an on-screen browser, draws them as a
 * column of text and maps the mouse to a row. SetPath rebuilds the list and recomputes row height
 * and column width from the Renderer font at the current Scale. GetSelection and Render lay out
 * rows from the same position at that row height, so the index one returns matches the row the
 * other draws. MoveTo navigates by entry index and keeps a depth counter that decides whether a
 * "..." parent entry heads the list. Filter and Scale only take effect on the next SetPath.
 */
using Syriren;
using System;
using System.Collections.Generic;
using System.IO;
using CalteRia.Graphics;
using Syriren.System;
using Microsoft.Xna.Framework;
using Syriren.System.Input;
using Syriren.System.Utilities;

namespace Syriren.System.Helper
{
    public class DirectoryStructure
    {
        public struct DirInfo
        {
            public bool isDirectory;
            public string filename;
            public DirInfo(string i_sFilename, bool i_bDirectory)
            {
                filename = i_sFilename;
                isDirectory = i_bDirectory;
            }
        };

        /// <summary>
        /// Order is the optional "..." entry, then directories, then files, so index 0 is the
        /// parent link whenever depth is above zero.
        /// </summary>
        List<DirInfo> directoryList = new List<DirInfo>();
        protected string currentPath;

        /// <summary>
        /// Levels entered below the path given to the constructor; the list only offers "..." when
        /// this is positive, so the list never navigates above that starting path.
        /// </summary>
        int depth = 0;

        int maxWidth = 0;
        /// <summary>
        /// Row height in pixels, scaled; GetSelection and Render both step by this amount.
        /// </summary>
        int stringHeight = 0;

        string filter = "";

        float scale = 1.0f;
        public int Depth
        {
            get { return depth; }
        }

        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }
        public int SelectionOffset
        {
            get { return stringHeight; }
        }

        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public int Count
        {
            get { return directoryList.Count; }
        }

        public string CurrentPath
        {
            get { return currentPath; }
        }

        public DirectoryStructure(string i_sPath)
        {
            SetPath(i_sPath);
        }

        private void ApplyFilter()
        {
            if (Filter != "")
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited.
                for (int i = Count - 1; i > 0; i--)
                {
                    int indexOfExtension = directoryList[i].filename.LastIndexOf(Filter);
                    // Only files whose name ends with Filter are removed, e.g. Filter ".xml"
                    // removes "a.xml" but not "a.xml.bak".
                    if (!directoryList[i].isDirectory && indexOfExtension != -1 && indexOfExtension == directoryList[i].filename.Length - Filter.Length)
                        directoryList.RemoveAt(i);
                }
            }

        }
        public void SetPath(string i_sPath)
        {
            directoryList.Clear();
            DirectoryInfo pathDir = new DirectoryInfo(PathManager.NormalizePath(i_sPath));
            // Stored as given, not normalized, so later paths are built by appending "\\" to this
            // text.
            currentPath = i_sPath;
            if (depth > 0)
            {
                directoryList.Add(new DirInfo("...", true));
            }

            if (pathDir.Exists)
            {
                // Both loops index from the end, so entries are added in the reverse of the order
                // GetDirectories and GetFiles return them; hidden entries are skipped.
                for (int i = 0; i < pathDir.GetDirectories().Length; i++)
                {
                    if ((pathDir.GetDirectories()[pathDir.GetDirectories().Length - i - 1].Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        continue;
                    directoryList.Add(new DirInfo(pathDir.GetDirectories()[pathDir.GetDirectories().Length - i - 1].Name, true));
                }
                for (int i = 0; i < pathDir.GetFiles().Length; i++)
                {
                    if ((pathDir.GetFiles()[pathDir.GetFiles().Length - i - 1].Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        continue;
                    directoryList.Add(new DirInfo(pathDir.GetFiles()[pathDir.GetFiles().Length - i - 1].Name, false));
                }
            }


            ApplyFilter();

            // Measured with Scale as it is now, so a later change to Scale leaves row height and
            // width stale until SetPath runs again.
            stringHeight = (int)(Renderer.Singleton.MeasureString(0, "1").Y * Scale);

            maxWidth = 0;
            // Runs after ApplyFilter, so the width covers only the entries that remain.
            for (int i = 0; i < Count; i++)
            {
                int stringwidth = (int)(Renderer.Singleton.MeasureString(0, directoryList[i].filename).X * Scale);
                if (maxWidth < stringwidth)
                {
                    maxWidth = stringwidth;
                }
            }
        }

        public void MoveTo(int i_folderId)
        {
            if (depth > 0 && i_folderId == 0)
            {
                // Depth changes before SetPath so the new list gets or drops the "..." entry to
                // match the new level.
                depth--;
                SetPath(GetParentDirectory());

            }
            else if (i_folderId >= 0 && i_folderId < Count && IsDirectory(i_folderId))
            {
                depth++;
                SetPath(GetSelectionDirPath(i_folderId));
            }
        }

        /// <summary>
        /// Returns the index of the row under the mouse, or -1 if none; each row is maxWidth by
        /// SelectionOffset, stacked down from l_vPos.
        /// </summary>
        public int GetSelection(Vector2 l_vPos)
        {
            Rectangle rect = new Rectangle((int)l_vPos.X, (int)l_vPos.Y, maxWidth, SelectionOffset);
            int controlHover = -1;
            Point point = new Point((int)InputManager.Singleton.GetMousePosition().X, (int)InputManager.Singleton.GetMousePosition().Y);
            for (int i = 0; i < Count; i++)
            {
                if (rect.Contains(point))
                    controlHover = i;

                rect.Y += SelectionOffset;
            }
            return controlHover;
        }



        public string GetFilename(int i_fileId)
        {
            return directoryList[i_fileId].filename;
        }

        public string GetFullPath(int i_fileId)
        {
            Syriren.System.Utilities.Assert.Throw(i_fileId >= 0 && i_fileId < Count, "Invalid selection");
            return CurrentPath + "\\" + directoryList[i_fileId].filename;
        }

        public bool IsDirectory(int i_fileId)
        {
            // Out-of-range indices give false rather than failing, which MoveTo relies on.
            return i_fileId >= 0 && i_fileId < Count && directoryList[i_fileId].isDirectory;
        }

        private string GetSelectionDirPath(int i_fileId)
        {
            Utilities.Assert.Throw(i_fileId >= 0 && i_fileId < Count, "Invalid directory selection");
            
            return currentPath + "\\" + directoryList[i_fileId].filename;
        }

        private string GetParentDirectory()
        {
            // Cuts at the last backslash, e.g. "C:\\a\\b" becomes "C:\\a".
            return currentPath.Substring(0, currentPath.LastIndexOf("\\"));
        }

        /// <summary>
        /// Unlike maxWidth and SelectionOffset, this sums unscaled heights and keeps the widest
        /// unscaled name, ignoring Scale.
        /// </summary>
        public Vector2 GetSize()
        {
            Renderer renderer = Renderer.Singleton;
            Vector2 sizeResult = Vector2.Zero;
            for (int i = 0; i < Count; i++)
            {
                Vector2 stringSize = renderer.MeasureString(0, directoryList[i].filename);
                sizeResult.Y += stringSize.Y;
                if (stringSize.X > sizeResult.X)
                {
                    sizeResult.X = stringSize.X;
                }
            }
            return sizeResult;
        }

        public void Render(int i_iSelection, Vector2 i_vPos)
        {
            for (int i = 0; i < Count; i++)
            {
                Color color = Color.Gray;
                // The selection colour takes precedence over the directory colour.
                if (i == i_iSelection)
                {
                    color = Color.Red;
                }
                else if (IsDirectory(i))
                {
                    color = Color.LightBlue;
                }

                Renderer.Singleton.DrawText(0, i_vPos, directoryList[i].filename, color, Color.Black, Scale, 0);
                // i_vPos is a copy, so stepping it down does not move the caller's position.
                i_vPos.Y += SelectionOffset;
            }
        }
    }

}
