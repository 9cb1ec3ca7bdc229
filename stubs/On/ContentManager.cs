// Stand-in for the game's hook assembly (namespace On.RoR2): the one hook the plug-in adds, on
// ContentManager.SetContentPacks, which the game stand-in runs, the last added outermost.
using System.Collections.Generic;
using RoR2Content = RoR2.ContentPack;

namespace On.RoR2
{
    public static class ContentManager
    {
        public delegate void orig_SetContentPacks(List<RoR2Content> newContentPacks);

        public delegate void hook_SetContentPacks(orig_SetContentPacks orig, List<RoR2Content> newContentPacks);

        internal static readonly List<hook_SetContentPacks> hooks = new List<hook_SetContentPacks>();

        public static event hook_SetContentPacks SetContentPacks
        {
            add => hooks.Add(value);
            remove => hooks.Remove(value);
        }
    }
}
