/*
 * Stand-in for the Jotunn mod library's GUIManager: its fonts are not loaded here, so
 * AveriaSerifBold stays null unless the host's part sets one.
 */
using UnityEngine;

namespace Jotunn.Managers
{
    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();

        public Font AveriaSerifBold { get; set; }
    }
}
