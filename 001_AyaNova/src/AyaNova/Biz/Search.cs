using System.Globalization;
using System.Text;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
namespace AyaNova.Biz;

//Static wrapper functions
public static class Search
{

    /// <summary>
    /// Runs a keyword search. A record matches only if every phrase word, exact or wildcard, hits
    /// at least one of its indexed words. Matches are then cut to those the user may read, capped
    /// at MaxResults, named and returned. An empty or whitespace phrase returns an empty result
    /// without touching the database.
    /// </summary>
    public static async Task<SearchReturnObject> DoSearchAsync(AyContext ct, long translationId, AuthorizationRoles currentUserRoles, long currentUserId, SearchRequestParameters searchParameters)
    {
        //Init return object
        SearchReturnObject ReturnObject = new SearchReturnObject();
        List<AyaTypeId> MatchingObjects = new List<AyaTypeId>();

        if (!searchParameters.IsValid)
        {
            return ReturnObject;
        }

        // A literal "%" typed by the user must not act as a LIKE wildcard. It is swapped for a
        // placeholder word here, before "*" becomes "%", so that the breaker, which keeps '%' as a
        // wildcard character, treats the two differently.
        searchParameters.Phrase = searchParameters.Phrase.Replace("%", "pctsym"); //Replace sql wild card with word that won't match
        searchParameters.Phrase = searchParameters.Phrase.Replace("*", "%"); //Use "*" instead of "%" for wild cards

        //-----
        //Parse search phrase into words/wildcards
        //https://www.postgresql.org/docs/current/static/textsearch-controls.html
        var PhraseItems = await BreakSearchPhraseAsync(translationId, searchParameters.Phrase);
        if (PhraseItems.Count == 0)
        {
            return ReturnObject;
        }

        //split lists into wild cards and otherwise
        List<string> AllSearchPhraseItems = PhraseItems;//compatabilty
        List<string> AllSearchPhraseItemsNoWildCard = new List<string>();
        List<string> AllSearchPhraseItemsWildCard = new List<string>();
        foreach (string s in AllSearchPhraseItems)
        {
            if (s.Contains("%"))
            {
                // Restores the user's literal percent as an escaped "\%" so LIKE matches it as a
                // character, not as a wildcard.
                AllSearchPhraseItemsWildCard.Add(s.Replace("pctsym", "\\%"));//change wild card back to "%" and set for "like"
            }
            else
            {
                // Only terms holding a real wildcard go to LIKE. A term with nothing but a user
                // percent is compared with "=", so it carries the escaped text as written.
                AllSearchPhraseItemsNoWildCard.Add(s.Replace("pctsym", "\\%"));
            }
        }

        //Build sql query with select items statements generated from phrase
        StringBuilder sbSQL = new StringBuilder();
        // Parameter values are appended in the same order the @pN placeholders are numbered. The n
        // + 1 naming below relies on that order, so both loops must keep it.
        List<string> sqlParameterValues = new List<string>();
        int i = 0;
        sbSQL.Append("WITH qr AS (SELECT asearchkey.atype, asearchkey.objectid, ");

        //iterate words with no wildcards
        foreach (string s in AllSearchPhraseItemsNoWildCard)
        {
            sqlParameterValues.Add(s);
            // Each term gets its own count column stN. The outer WHERE then requires every stN >
            // 0, which gives AND semantics across terms for each record.
            sbSQL.Append($"COUNT(*) FILTER (WHERE asearchdictionary.word = @p{++i}) AS st{i}, ");
        }
        //iterate words with wildcards
        foreach (string s in AllSearchPhraseItemsWildCard)
        {
            sqlParameterValues.Add(s);
            sbSQL.Append($"COUNT(*) FILTER (WHERE asearchdictionary.word LIKE @p{++i}) AS st{i}, ");
        }

        // Drops the trailing ", " left by the last column. The phrase broke into at least one word,
        // so at least one column is always present here.
        sbSQL.Length = sbSQL.Length - 2;//remove last comma

        string clResult = string.Empty;
        if (searchParameters.TypeOnly != AyaType.NoType)
        {
            // The cast yields a plain integer, so this inline text holds only digits.
            clResult = $"AND ASEARCHKEY.ATYPE={(int)searchParameters.TypeOnly}";
        }

        // The type filter sits in the ON clause of the inner join, so it limits the joined key
        // rows the same way a WHERE would.
        sbSQL.Append($" FROM asearchdictionary INNER JOIN asearchkey ON asearchdictionary.id = asearchkey.wordid {clResult} GROUP BY asearchkey.objectid, asearchkey.atype) SELECT atype, objectid FROM qr WHERE ");


        // Counts i back down to 1 so that every stN column is tested and "AND " separates all but
        // the last test. For example, i = 3 gives "st3 > 0 AND st2 > 0 AND st1 > 0".
        for (; i > 0; i--)
        {
            sbSQL.Append($"st{i} > 0 {(i > 1 ? "AND " : "")}");
        }

        using (var command = ct.Database.GetDbConnection().CreateCommand())
        {
            await ct.Database.OpenConnectionAsync();
            command.CommandText = sbSQL.ToString();
            for (int n = 0; n < sqlParameterValues.Count; n++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = $"p{n + 1}";
                parameter.Value = sqlParameterValues[n];
                command.Parameters.Add(parameter);
            }
            using (var qr = await command.ExecuteReaderAsync())
            {
                while (qr.Read())
                {
                    // The column order atype, objectid follows the final SELECT in the generated
                    // SQL.
                    MatchingObjects.Add(new AyaTypeId((AyaType)qr.GetInt32(0), qr.GetInt64(1)));
                }
            }
        }
        //
        //CHECK OBJECT LEVEL AUTH, if attachment, need to convert aType to attach to object so not readable always as FileAttachment
        List<AyaTypeId> CanReadMatchingObjects = new List<AyaTypeId>();
        foreach (AyaTypeId at in MatchingObjects)
        {
            if (at.AType == AyaType.FileAttachment)
            {
                // Attachments are reported as the object they are attached to, and read access is
                // checked on that object's type. FA is dereferenced without a null check, so the
                // attachment row must still exist.
                var FA = await ct.FileAttachment.AsNoTracking().FirstOrDefaultAsync(z => z.Id == at.ObjectId);
                if (Authorized.HasReadFullRole(currentUserRoles, FA.AttachToAType))
                {
                    // The same parent object can be added more than once, for example when several
                    // of its attachments match.
                    CanReadMatchingObjects.Add(new AyaTypeId(FA.AttachToAType, FA.AttachToObjectId));
                }
            }
            else if (at.AType == AyaType.Memo)
            {
                //MEMO readertype authorization overrides the ATYPE, based on memo sent to current user
                bool Authorized = await ct.Memo.AsNoTracking().AnyAsync(z => z.Id == at.ObjectId && z.ToId == currentUserId);
                if (Authorized)
                {
                    CanReadMatchingObjects.Add(at);
                }
            }
            else if (at.AType == AyaType.Reminder)
            {//REMINDER readertype overrides the ATYPE, based on reminder belonging to current user
                bool Authorized = await ct.Reminder.AsNoTracking().AnyAsync(z => z.Id == at.ObjectId && z.UserId == currentUserId);
                if (Authorized)
                {
                    CanReadMatchingObjects.Add(at);
                }
            }
            else
            {//normal readers
                if (Authorized.HasReadFullRole(currentUserRoles, at.AType))
                {
                    CanReadMatchingObjects.Add(at);
                }
            }
        }
        // TotalResultsFound counts readable matches before the MaxResults cap is applied.
        MatchingObjects = CanReadMatchingObjects;
        //
        ReturnObject.TotalResultsFound = MatchingObjects.Count;

        //with requested or default max applied
        if (searchParameters.MaxResults > 0)
        {
            // The cap is taken in database row order, before sorting, so which records survive
            // does not depend on the type and id ordering below.
            MatchingObjects = MatchingObjects.Take(searchParameters.MaxResults).ToList();
        }

        //first sort groups by type
        //then newest first within each type
        var sl = MatchingObjects
                            .OrderBy(z => z.AType)
                            .ThenByDescending(z => z.ObjectId);
        //        
        using var nameCommand = ct.Database.GetDbConnection().CreateCommand();
        // A single command is reused for every name lookup below, and the connection is opened
        // before the loop.
        ct.Database.OpenConnection();//NOT async version troubling EF DB connection processing
        foreach (AyaTypeId at in sl)
        {
            SearchResult sr = new SearchResult();
            // Looks up the display name in the requested translation, one query per result.
            sr.Name = BizObjectNameFetcherDirect.Name(at.AType, at.ObjectId, translationId, nameCommand);
            sr.Id = at.ObjectId;
            sr.Type = at.AType;
            ReturnObject.SearchResults.Add(sr);
        }


        //
        return ReturnObject;//all done          
    }





    //Util
    //Parameters
    public class SearchRequestParameters
    {
        public string Phrase { get; set; }
        public AyaType TypeOnly { get; set; }
        public int MaxResults { get; set; }

        /// <summary>
        /// The defaults mean no type filter and at most 500 results. MaxResults of 0 or less
        /// disables the cap.
        /// </summary>
        public SearchRequestParameters()
        {
            TypeOnly = AyaType.NoType;
            MaxResults = 500;
        }
        public bool IsValid
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Phrase))
                {
                    return true;
                }
                return false;
            }
        }
    }

    //Result item
    public class SearchResult
    {
        public string Name { get; set; }
        public AyaType Type { get; set; }
        public long Id { get; set; }
    }
    //Return object
    public class SearchReturnObject
    {
        public long TotalResultsFound { get; set; }
        public List<SearchResult> SearchResults { get; set; }

        public SearchReturnObject()
        {
            TotalResultsFound = 0;
            SearchResults = new List<SearchResult>();
        }
    }



    //Summary search for line output in type-ahead forms
    public static async Task<string> GetInfoAsync(long translationId, AuthorizationRoles currentUserRoles, long userId, string phrase, int max, AyaType ayaType, long id, AyContext ct)
    {
        // Uses the same placeholder and wildcard swap as DoSearchAsync, so the terms line up with
        // what the search matched on.
        phrase = phrase.Replace("%", "pctsym"); //Replace sql wild card with word that won't match
        phrase = phrase.Replace("*", "%"); //Use "*" instead of "%" for wild cards

        var PhraseItems = await BreakSearchPhraseAsync(translationId, phrase);

        //get summary data object for object by type and id 
        var Obj = (ISearchAbleObject)BizObjectFactory.GetBizObject(ayaType, ct, userId, currentUserRoles, translationId);

        SearchIndexProcessObjectParameters sparams = await Obj.GetSearchResultSummary(id, ayaType);

        //return summary line that shows search terms ranked in context
        ExtractAndRank ear = new ExtractAndRank();
        ear.Process(sparams, PhraseItems.ToArray(), max);
        //
        return ear.Extract;
    }

    #region Search indexing


    //
    // Service routines for processing new/updated/deleted objects into indexes for TYPE searching
    // These are specifically for adding new and updating the for type searching keyword indexing

    public static async Task ProcessNewObjectKeywordsAsync(SearchIndexProcessObjectParameters searchIndexObjectParameters)
    {
        await ProcessKeywordsAsync(searchIndexObjectParameters, true);
    }

    public static async Task ProcessUpdatedObjectKeywordsAsync(SearchIndexProcessObjectParameters searchIndexObjectParameters)
    {
        await ProcessKeywordsAsync(searchIndexObjectParameters, false);
    }


    public static async Task ProcessDeletedObjectKeywordsAsync(long objectID, AyaType aType, AyContext ct)
    {
        //delete any indexed keyword wordids for this object
        await ct.Database.ExecuteSqlInterpolatedAsync($"delete from asearchkey where objectid={objectID} and aType={(int)aType}");
    }

    //Help process new or updated objects
    //This is specifically for adding new and updating for type searching keyword indexing
    private static async Task ProcessKeywordsAsync(SearchIndexProcessObjectParameters p, bool newRecord)
    {
        //Store all the words per-field and break them into words
        //NOTE: sometimes words are empty, ignore them so we don't log that as an error when they are empty and no point
        //      in processing them or the database.


        var Words = await BreakAsync(p.TranslationId, p.Words);

        // Nothing is written when the record breaks into no words, so an update that empties every
        // field leaves its old index entries in place.
        if (Words.Count == 0)//record is empty ignore it
        {
            return;
        }
        //From the array Words run procedure aydosearchindex
        //with parameters (being an already normalized list) words asked to be processed as being related to the incoming AType AND ObjectId and whether or not the function call is for an update (and thus deleting entries that have been orphaned)
        using (AyContext ct = ServiceProviderProvider.DBContext)
        {
            // The last argument is true for updates, which the procedure uses to drop orphaned
            // words for this object. The word list is passed as a single array parameter.
            await ct.Database.ExecuteSqlInterpolatedAsync($"call aydosearchindex({Words},{p.ObjectId},{p.AType},{!newRecord})");
        }
    }
    #endregion


    #region TextBreak

    //
    //  Breaker adaptation
    //
    //     breaks a given string or array of strings in tokens which are ... well, platform-dependant.
    //     in general: numbers and letters, no symbols considered a token
    //    It has explicit support for chinese/japanese/korean "letters", which is what the class is alled for:
    //     - ignoring the (potentially many) "+" sign, "-" sign, periods or patches of sibyllinic characters in a string
    //     - identifying proper chinese tokens, since they don't have spaces between words (some users search for one ideogram as a token)
    //     - digits are considered as such in all alphabets
    //   description of Unicode range for ideograms at http://www.unicode.org/versions/Unicode6.1.0/ch18.pdf page 41
    //
    internal static async Task<List<string>> BreakAsync(long translationId, List<string> textStrings)
    {
        return await BreakCoreAsync(translationId, false, textStrings);
    }

    internal static async Task<List<string>> BreakAsync(long translationId, string textString)
    {
        List<string> textStrings = new List<string>(1);
        textStrings.Add(textString);

        return await BreakCoreAsync(translationId, false, textStrings);
    }

    internal static async Task<List<string>> BreakSearchPhraseAsync(long translationId, string searchPhrase)
    {
        List<string> textStrings = new List<string>();
        textStrings.Add(searchPhrase);

        // Search phrases keep '%' wildcards and skip stop-word filtering, so a user can search for
        // a stop word.
        return await BreakCoreAsync(translationId, true, textStrings, true);
    }

    //
    //    Actual break routine
    //
    internal static async Task<List<string>> BreakCoreAsync(long translationId, bool KeepWildCards, List<string> textStrings, bool ignoreStopWords = false)
    {

        //generic translation words        
        SearchTranslationWordBreakDataCache.TranslationWordBreakingData tsd = await SearchTranslationWordBreakDataCache.GetWordBreakData(translationId);

        //CONST
        const int MaxWordSize = 255;//Maximum word size, useful to filter codes, not used for CJK
        const int MinWordSize = 2;//minimum valid word size

        //from url_break_words_utf8.c, virtually same as http://www.postgresql.org/docs/9.1/static/textsearch-parsers.html
        //                                            word token type
        //...                                   asciiword
        //…abcd_efg…                            asciiword
        //уеии_адаав123344                      word (kirilic)
        //…完全上海话测试…                        word (cjk)




        StringBuilder sbWord = new StringBuilder();
        List<string> listOfWordsFinal = new List<string>();//strings to send back, filling this up for all worlds called from each other if so desired
        List<string> listOfSearchWords = new List<string>();//Return object of scrubbed words
        //
        //Walk each string passed to break down word segments
        foreach (string ToBreak in textStrings)
        {
            if (string.IsNullOrEmpty(ToBreak))
            {
                continue;
            }
            TextElementEnumerator cc = StringInfo.GetTextElementEnumerator(ToBreak);//iterate by grapheme cluster

            cc.Reset();

            TokenTypes lastCharacterType = TokenTypes.Nothing;
            while (cc.MoveNext())
            {
                // Only the first char of each grapheme is looked at, so combining marks and the
                // second half of a surrogate pair are never added.
                char ccc = cc.GetTextElement()[0];//grab the first character of the possible more than one character "text element"

                if (!tsd.CJKIndex)
                {
                    //THIS IS THE BRANCH FOR WHEN INDEXING OF CHINESE JAPANESE KOREAN SCRIPT IS TURNED OFF
                    //DEFAULT/FASTER STANDARD BREAKER WITHOUT CJK INDEXING

                    if (char.IsLetterOrDigit(ccc) || ((KeepWildCards) && ccc == '%'))//DEFAULT/FASTER STANDARD BREAKER WITHOUT CJK INDEXING
                    {
                        ccc = char.ToLower(ccc, System.Globalization.CultureInfo.CurrentCulture);
                        // On reaching 255 characters, the word is flushed and a new one starts
                        // with this character. A 600-character run becomes pieces of 255, 255 and
                        // 90.
                        if (sbWord.Length > 0 && sbWord.Length >= MaxWordSize)
                        {
                            if (!listOfWordsFinal.Contains(sbWord.ToString()))
                            {
                                listOfWordsFinal.Add(sbWord.ToString());
                            }
                            sbWord.Length = 0;
                            sbWord.Append(ccc);
                        }
                        else
                        {
                            //append it
                            sbWord.Append(ccc);
                        }

                        lastCharacterType = TokenTypes.Latin;
                    }
                    else
                    {
                        lastCharacterType = TokenTypes.Separator;
                        if (sbWord.Length > 0)
                        {
                            if (!listOfWordsFinal.Contains(sbWord.ToString()))
                            {
                                listOfWordsFinal.Add(sbWord.ToString());
                            }
                            sbWord.Length = 0;
                        }
                    }

                }
                else
                {//exercise cjk  
                    bool isLatin = false;

                    // Everything below 256 (ASCII and Latin-1) is handled by the Latin rules. Any
                    // higher letter is treated as CJK, even a Cyrillic one.
                    if (ccc < 256)
                    {
                        isLatin = true;
                    }

                    if (isLatin)
                    {
                        if (char.IsLetterOrDigit(ccc) || ((KeepWildCards) && ccc == '%'))//DEFAULT/FASTER STANDARD BREAKER WITHOUT CJK INDEXING
                        {
                            ccc = char.ToLower(ccc, System.Globalization.CultureInfo.CurrentCulture);
                            if (sbWord.Length > 0)
                            {
                                // A script change from CJK to Latin ends the current word without
                                // any separator between them.
                                if (lastCharacterType == TokenTypes.CJK || sbWord.Length >= MaxWordSize)
                                {
                                    if (!listOfWordsFinal.Contains(sbWord.ToString()))
                                    {
                                        listOfWordsFinal.Add(sbWord.ToString());
                                    }
                                    sbWord.Length = 0;
                                    sbWord.Append(ccc);
                                    lastCharacterType = TokenTypes.Latin;
                                    continue;
                                }
                            }
                            //append it
                            sbWord.Append(ccc);
                            lastCharacterType = TokenTypes.Latin;
                        }
                        else
                        {
                            lastCharacterType = TokenTypes.Separator;
                            if (sbWord.Length > 0)
                            {
                                if (!listOfWordsFinal.Contains(sbWord.ToString()))
                                {
                                    listOfWordsFinal.Add(sbWord.ToString());
                                }
                                sbWord.Length = 0;
                            }
                        }
                    }
                    else if (char.IsLetter(ccc) || ((KeepWildCards) && ccc == '%'))//CJK?
                    {
                        if (sbWord.Length > 0)
                        {
                            // A script change from Latin to CJK ends the current word the same
                            // way.
                            if (lastCharacterType == TokenTypes.Latin || sbWord.Length >= MaxWordSize)
                            {
                                if (!listOfWordsFinal.Contains(sbWord.ToString()))
                                {
                                    listOfWordsFinal.Add(sbWord.ToString());
                                }
                                sbWord.Length = 0;
                                sbWord.Append(ccc);
                                lastCharacterType = TokenTypes.CJK;
                                continue;
                            }
                            else if (lastCharacterType == TokenTypes.CJK)
                            {
                                //word so far + this char as a word, this is for search indexing
                                //add partial
                                sbWord.Append(ccc);
                                if (!listOfWordsFinal.Contains(sbWord.ToString()))
                                {
                                    listOfWordsFinal.Add(sbWord.ToString());
                                }

                                //new word with just this char, so partial+newword can be built
                                sbWord.Length = 0;
                                sbWord.Append(ccc);
                                lastCharacterType = TokenTypes.CJK;
                                continue;
                            }
                        }
                        sbWord.Append(ccc);
                        lastCharacterType = TokenTypes.CJK;
                    }
                    else
                    {
                        lastCharacterType = TokenTypes.Separator;
                        if (sbWord.Length > 0)
                        {
                            if (!listOfWordsFinal.Contains(sbWord.ToString()))
                            {
                                listOfWordsFinal.Add(sbWord.ToString());
                            }
                            sbWord.Length = 0;
                        }
                    }
                }
            }//next char


            //get any remnant word in the hopper
            if (sbWord.Length > 0)
            {
                // Flushes the last word, since the string may end without a separator. This also
                // resets sbWord so it is empty for the next string.
                if (!listOfWordsFinal.Contains(sbWord.ToString()))
                {
                    listOfWordsFinal.Add(sbWord.ToString());
                }
                sbWord.Length = 0;
            }
        }//next string


        //
        //Exit early here if there are zero words!
        if (listOfWordsFinal.Count == 0)
        {
            return listOfSearchWords;//blank return
        }
        //
        //Filter and scrub/return words as search words
        //
        foreach (string word in listOfWordsFinal)
        {
            // The stop-word check is an exact, case-sensitive match against the lowercased words.
            if (word.Length >= MinWordSize || (KeepWildCards && word.Contains('%')))//short words are kept only if they hold a wild card
            {
                if (ignoreStopWords)
                {
                    listOfSearchWords.Add(word);
                }
                else if (!tsd.StopWords.Contains(word))
                {
                    listOfSearchWords.Add(word);
                }
            }
        }
        //
        return listOfSearchWords;
    }// end sub break
    #endregion


    //Rank algorithm for search summary string extraction
    public sealed class ExtractAndRank
    {
        private string[]? searchTerms;
        private string rawtext;
        private float ranking;
        private string extract = "";

        public float Ranking
        {
            get { return this.ranking; }
        }

        public int MaximumCharactersToExtract
        {
            get { return this.maximumCharactersToExtract; }
            // Extracts are never shorter than 10 characters.
            set
            {
                if (value > 10)
                {
                    this.maximumCharactersToExtract = value;
                }
                else
                {
                    this.maximumCharactersToExtract = 10;
                }
            }
        }

        public int ExtractionThresholdRank
        {
            get { return this.extractionThresholdRank; }
            set
            {
                if (value > 100)
                {
                    this.extractionThresholdRank = 100;
                }
                else if (value < 0)
                {
                    this.extractionThresholdRank = 0;
                }
                else
                {
                    this.extractionThresholdRank = value;
                }
            }
        }

        public bool FlattenExtract
        {
            get { return this.flattenExtract; }
            set { this.flattenExtract = value; }
        }

        public string Extract
        {
            get { return extract; }
        }




        /// <summary>
        /// Call this first
        /// </summary>
        public void Process(SearchIndexProcessObjectParameters searchObjectParams, string[] searchTerms, int max)
        {
            // Writes the field directly, so the 10-character floor in the setter does not apply
            // here.
            this.maximumCharactersToExtract = max;
            this.ranking = 0;
            this.extract = "";

            string temp = String.Join(" ", searchObjectParams.Words);
            if ((temp == null) || (temp == ""))
            {
                return;
            }

            this.rawtext = temp;


            if ((searchTerms == null) || (searchTerms.Length == 0))
            {
                return;
            }
            this.searchTerms = searchTerms;

            //Rank off the bat
            this.ranking = this.score(0, rawtext.Length);

            // No extract is built unless the whole text scores above the threshold, which defaults
            // to 10.
            if (this.ranking > this.extractionThresholdRank)
            {
                DoExtract();
            }
        }


        private float score(int nStartPos, int nEndPos)
        {
            if (nStartPos < 0)
            {
                nStartPos = 0;
            }

            if (nEndPos > rawtext.Length)
            {
                nEndPos = rawtext.Length;
            }

            int totalSearchTermCharactersFound = 0;
            // The window is clamped to the text, and both sides are lowercased with the current
            // culture.
            string tempText = rawtext.Substring(nStartPos, nEndPos - nStartPos).ToLower(System.Globalization.CultureInfo.CurrentCulture);
            int uniqueHitCount = 0;


            //Grab unique hits same as search algorithm but build it fresh
            foreach (string stp in this.searchTerms)
            {
                // '%' is stripped, so a wildcard term is matched as a plain substring. A term made
                // only of '%' becomes empty and is skipped.
                string temp = stp.ToLower(System.Globalization.CultureInfo.CurrentCulture).Replace("%", "");
                if (temp.Length == 0)
                {
                    continue;
                }
                int nPos = tempText.IndexOf(temp);
                if (nPos != -1)
                {
                    uniqueHitCount++;
                    while (nPos != -1)
                    {
                        totalSearchTermCharactersFound += temp.Length;
                        // Searches from nPos + 1, so overlapping occurrences are each counted.
                        // "aa" in "aaa" counts 2 times, adding 4 characters.
                        nPos = tempText.IndexOf(temp, (nPos + 1));
                    }
                }
            }
            if (uniqueHitCount == 0)
            {
                return 0;
            }

            //Unique hits are up to 75% of extract
            //Term hits ** length of term are up to 25% of extract

            //This is what's awarded of 75% which is what search terms fill from unique terms
            float UniqueHitPercentageContribution = 75.0f * ((float)uniqueHitCount / this.searchTerms.GetLength(0));

            //This is the secondary % of 25% consisting of how MUCH of the extract consists of THE SEARCH TERMS FOUND
            float OccurencesPercentageContribution = 0.0f;
            if (totalSearchTermCharactersFound > 0)
            {
                // For example, 10 term characters in a 40-character window gives 6.25.
                OccurencesPercentageContribution = 25.0f * ((float)totalSearchTermCharactersFound / tempText.Length);
            }

            return UniqueHitPercentageContribution + OccurencesPercentageContribution;
        }



        /// <summary>
        /// Determine whether the entire string should be returned as an
        /// "extract", or whether we should return a section of the string
        /// </summary>
        private void DoExtract()
        {
            // Text shorter than the limit is returned whole, without ellipses.
            if (rawtext.Length < maximumCharactersToExtract)
            {
                this.extract = rawtext;
                return;
            }

            //Find smallest search term length to use as the step size
            string bestExtract = "";
            float bestRanking = 0;
            float tempRank = 0;
            int centerpos = 0;
            int minterm = int.MaxValue;
            foreach (string s in this.searchTerms!)
            {
                if (s.Length < minterm)
                {
                    minterm = s.Length;
                }
            }
            int rindex = 0;
            // Windows start at 0 and move by the shortest term length, which includes any '%'
            // characters. The window ending exactly at the text's end is never scored.
            while (rindex < (rawtext.Length - maximumCharactersToExtract))
            {
                tempRank = this.score(rindex, (rindex + maximumCharactersToExtract));

                if (tempRank != 0)
                {
                    if (tempRank > bestRanking)
                    {
                        bestRanking = tempRank;
                        bestExtract = rawtext.Substring(rindex, maximumCharactersToExtract);
                        centerpos = rindex + (maximumCharactersToExtract / 2);
                    }

                    // On a tie, the window whose start equals the midpoint of the first best
                    // window replaces it, which moves the snippet toward centering on the hit.
                    if ((tempRank == bestRanking) && (rindex == centerpos))
                    {
                        bestExtract = rawtext.Substring(rindex, maximumCharactersToExtract);
                    }
                }
                // A step of 0, from an empty term, would stop the loop from advancing.
                rindex += minterm;
            }
            if (flattenExtract)
            {
                this.extract = "..." + bestExtract.Trim().Replace("\r", "").Replace("\n", "").Replace("\t", "") + "...";
            }
            else
            {
                this.extract = "..." + bestExtract.Trim() + "...";
            }
        }
        //
        private bool flattenExtract = true;
        private int extractionThresholdRank = 10;
        private int maximumCharactersToExtract = 40;
    }




    //Delegate object to pass as parameter to search index routines
    public class SearchIndexProcessObjectParameters
    {
        public long TranslationId { get; set; }
        public long ObjectId { get; set; }
        public AyaType AType { get; set; }
        public List<string> Words { get; set; }


        public SearchIndexProcessObjectParameters(long translationId, long objectID, AyaType aType)
        {
            Words = new List<string>();
            this.TranslationId = translationId;
            this.ObjectId = objectID;
            this.AType = aType;
        }

        public SearchIndexProcessObjectParameters()
        {
            Words = new List<string>();
            this.TranslationId = 0;
            this.ObjectId = 0;
            this.AType = AyaType.NoType;
        }

        /// <summary>
        /// Blank strings are skipped so they never reach the breaker.
        /// </summary>
        public SearchIndexProcessObjectParameters AddText(string s)
        {
            if (!string.IsNullOrWhiteSpace(s))
                Words.Add(s);
            return this;
        }

        public SearchIndexProcessObjectParameters AddText(long l)
        {
            Words.Add(l.ToString());
            return this;
        }


        public SearchIndexProcessObjectParameters AddText(List<string> lWords)
        {
            if (lWords != null)
            {
                foreach (string s in lWords)
                {
                    if (!string.IsNullOrWhiteSpace(s))
                        Words.Add(s);
                }
            }
            return this;
        }

        public SearchIndexProcessObjectParameters AddCustomFields(string jsonString)
        {
            AddText(AyaNova.Util.JsonUtil.GetCustomFieldsAsStringArrayForSearchIndexing(jsonString));
            return this;
        }
    }



    public enum TokenTypes : int
    {
        Nothing,
        Separator,
        CJK,
        Latin
    }

}
