// Engine stand-in: UnityEngine.LayerMask, with layer names from the project's layer table
// (ProjectSettings/TagManager.txt, shipped with the game).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        static string[] s_Names;
        static string[] Names
        {
            get
            {
                if (s_Names != null) return s_Names;
                s_Names = new string[32];
                string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.txt");
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string l = line.Trim();
                        int space = l.IndexOf(' ');
                        if (l.Length == 0 || l.StartsWith("#") || space < 0) continue;
                        s_Names[int.Parse(l.Substring(0, space))] = l.Substring(space + 1).Trim();
                    }
                return s_Names;
            }
        }
        /// <summary>
        /// Names come only from the table file, so without it even "Default" gives -1, while Unity
        /// always names its built-in layer 0 Default.
        /// </summary>
        public static int NameToLayer(string layerName) { return Array.IndexOf(Names, layerName); }
    }
}
