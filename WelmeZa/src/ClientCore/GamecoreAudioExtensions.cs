/*
 * Extension methods that resolve an audio type name, through the lookup service, into its type,
 * info, asset name or licensed-music tag.
 */
using System;
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
    public static class GamecoreAudioExtensions
    {
        public static string GetAssetNameFromAudioTypeName(this IGameCoreAudioLookupService @this, string audioTypeName)
        {
            AudioType audioTypeID = @this.LookupAudioTypeFromName(audioTypeName);
            // A name that resolves to NONE gives "" and skips the info lookup.
            return audioTypeID == AudioType.NONE ? "" : @this.GetAssetNameFromAudioType(audioTypeID);
        }

        public static string GetAssetNameFromAudioType(this IGameCoreAudioLookupService @this, AudioType audioTypeID)
            => @this.LookupInfo(audioTypeID).mzAsset;

        public static InfoAudio GetInfoFromAudioTypeName(this IGameCoreAudioLookupService @this, string audioTypeName)
            => @this.LookupInfo(@this.LookupAudioTypeFromName(audioTypeName));

        public static bool IsLicensedTrack(this IGameCoreAudioLookupService @this, string audioTypeName)
        {
            if (string.IsNullOrEmpty(audioTypeName)) return false;
            // Each ?. turns a null service, info or tag list into null, and GetValueOrDefault then
            // makes it false; an extension method can run on a null receiver.
            bool? result = @this?.GetInfoFromAudioTypeName(audioTypeName)?.mazTags?.Contains("LicensedMusic");
            return result.GetValueOrDefault();
        }
    }
}
