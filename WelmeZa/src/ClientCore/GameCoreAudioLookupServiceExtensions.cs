/*
 * Extension methods that combine the per-tag audio lookups, either as a union or as an
 * intersection.
 */
using System.Collections.Generic;
using System.Linq;
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
    public static class GameCoreAudioLookupServiceExtensions
    {
        /// <summary>
        /// Flattens the per-tag lookups and removes duplicates, so an info carrying two of the tags
        /// appears once.
        /// </summary>
        public static IEnumerable<InfoAudio> GetAudioInfosMatchingAnyTagIn(this IGameCoreAudioLookupService @this, IEnumerable<string> tags)
            => (from tag in tags from info in @this.GetAudioInfosWithTag(tag) select info).Distinct();

        public static IEnumerable<InfoAudio> GetAudioInfosMatchingAllTagsIn(this IGameCoreAudioLookupService @this, IEnumerable<string> tags)
        {
            // With no tags, results stays null and the method returns null, not an empty sequence.
            // For example, tags a and b matching {1,2} and {2,3} give {2}.
            var results = default(HashSet<InfoAudio>);
            foreach (var result in from tag in tags select @this.GetAudioInfosWithTag(tag))
            {
                if (results == null)
                    results = new HashSet<InfoAudio>(result);
                else
                    results.IntersectWith(result);
            }

            return results?.AsEnumerable();
        }
    }
}
