/*
 * Holds one bundle's URL, version, web-build flag, background and immediate levels and restart
 * flag, all set only by the two constructors since the setters are private.
 */
using UnityEngine;

namespace pellaNo.Web
{
    public class gtBundleDef
    {
        public string url { get; private set; }

        public int version { get; private set; }

        public int backgroundLevel { get; private set; }

        public int immediateLevel { get; private set; }

        public bool isWebBuild { get; private set; }

        public bool requiresRestart { get; private set; }

        public gtBundleDef(string url, int version, bool isWebBuild)
        {
            this.url = url;
            this.version = version;
            this.isWebBuild = isWebBuild;

            // The short form leaves both levels at 0 and assumes a restart is needed; use the
            // six-argument constructor to clear it.
            this.requiresRestart = true;
        }

        public gtBundleDef(string url, int version, bool isWebBuild, int backgroundLevel, int immediateLevel, bool requiresRestart)
        {
            this.url = url;
            this.version = version;
            this.isWebBuild = isWebBuild;
            this.backgroundLevel = backgroundLevel;
            this.immediateLevel = immediateLevel;
            this.requiresRestart = requiresRestart;
        }
    }
}
