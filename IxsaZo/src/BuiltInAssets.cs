/*
 * Returns an asset: URI for a file bundled in the PreloadedAssets folder, or null when no listed
 * name matches exactly. The folder listing is read once, when the class is first used.
 */
using System;
using System.Linq;
using Android.Content.Res;
using IxsaZo.Annotations;

namespace IxsaZo {
    public static class BuiltInAssets {
        static readonly string[] precachedAssets =
            IxsaZo.Android.Application.Instance.Assets.List("PreloadedAssets");

        [CanBeNull]
        public static Uri GetAssetUri(string assetFileName) {
            if (precachedAssets.Any(name => name == assetFileName)) {
                return new Uri("asset:PreloadedAssets/"+assetFileName);
            }
            return null;
        }
    }
}
