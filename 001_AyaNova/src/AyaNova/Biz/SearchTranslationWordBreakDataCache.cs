using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz;

/// <summary>
/// Process-wide cache of stop words and the CJK flag per translation id. Entries are never
/// refreshed or removed, so changes to a translation are not seen until the process restarts.
/// </summary>
public class SearchTranslationWordBreakDataCache
{
    //This is a one time in memory cache that serves the two functions required for performant word breaking on each search (called often)

    //What are the stop words, broken into a collection
    //Is this translation set up for CJK indexing; asian language character search support

    static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
    static Dictionary<long, TranslationWordBreakingData> theCache = new Dictionary<long, TranslationWordBreakingData>();

    public class TranslationWordBreakingData
    {
        public bool CJKIndex { get; set; }
        public List<string> StopWords { get; set; }


        public TranslationWordBreakingData()
        {
            CJKIndex = false;
            StopWords = new List<string>();
        }
    }


    // Create a new translation data object OR supply existing already loaded if found
    public static async Task<TranslationWordBreakingData> GetWordBreakData(long id)
    {
        // The semaphore serializes the whole check-and-load, so the dictionary, which is not
        // thread-safe, is never written concurrently, and each id is loaded only once.
        await semaphoreSlim.WaitAsync();
        try
        {
            if (!theCache.ContainsKey(id))
            {
                // The entry is stored under the requested id, even though the load may fall back
                // to the default translation.
                theCache.Add(id, await GetTranslationSearchDataAsync(id));
            }
            return theCache.First(z => z.Key == id).Value;
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }


    internal static async Task<TranslationWordBreakingData> GetTranslationSearchDataAsync(long translationId)
    {
        TranslationWordBreakingData LSD = new TranslationWordBreakingData();

        using (AyContext ct = ServiceProviderProvider.DBContext)
        {

            List<string> Param = new List<string>();
            // Unknown ids fall back to the default translation, so every id gets stop words.
            translationId = await TranslationBiz.ReturnSpecifiedTranslationIdIfExistsOrDefaultTranslationId(translationId, ct);
            //Stop words
            Param.Add("StopWords1");
            Param.Add("StopWords2");
            Param.Add("StopWords3");
            Param.Add("StopWords4");
            Param.Add("StopWords5");
            Param.Add("StopWords6");
            Param.Add("StopWords7");

            var StaticTranslationInfo = await TranslationBiz.GetSubsetStaticAsync(Param, translationId);

            foreach (var e in StaticTranslationInfo)
            {
                // Entries of "?" are skipped. Others are split on single spaces, and doubled
                // spaces add empty words, which never match because the breaker yields none.
                if (e.Value != "?")
                {
                    LSD.StopWords.AddRange(e.Value.Split(" "));
                }
            }

            //
            //CJKIndex
            //            
            LSD.CJKIndex = await TranslationBiz.GetCJKIndexAsync(translationId, ct);
        }

        return LSD;

    }
}
