using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using AyaNova.Api.ControllerHelpers;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using AyaNova.DataList;
using Newtonsoft.Json.Linq;
using TwoFactorAuthNet;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace AyaNova.Biz
{
    internal class TranslationBiz : BizObject
    {
        internal TranslationBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles userRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = userRoles;
            BizType = AyaType.Translation;
        }

        internal static TranslationBiz GetBiz(AyContext ct, HttpContext? httpContext = null)
        {
            if (httpContext != null)
            {
                return new TranslationBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            }
            else
            {
                //NOTE: THIS REQUIRES USER 1 IS global admin and the default language is set
                return new TranslationBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
            }
        }





        //EXISTS
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.Translation.AnyAsync(z => z.Id == id);
        }



        internal async Task<Translation?> PutAsync(Translation putObject)
        {
            //LOAD ACTUAL SQL    items here                               
            var dbObject = await ct.Translation.Include("TranslationItems").SingleOrDefaultAsync(z => z.Id == putObject.Id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            if (dbObject.Stock == true)
            {
                AddError(ApiErrorCode.INVALID_OPERATION, "object", "Translation is a Stock translation and cannot be modified");
                return null;
            }

            //ASSIGN PUTOBJECT VALUES TO DBOBJECT AS APPROPRIATE AND TAKE INTO ACCOUNT 
            //AUTOMAPPING OF REFERENCES (INCLUDING COLLECTIONS!)
            //Some props should only be replaced if they are not null, for example a object that updates only the password
            //but the client has no way of knowing what the current value is so it will be sent as null and should be ignored
            //In this case, properties not to be copied when null:  (NONE)
            Util.CopyObject.Copy(putObject, dbObject, "Id, TranslationItems");


            //NOTE that the mapping will not find or assign the actual Key& Display property 
            //from the put object as it is labeled privately and databinding
            //this isn't usually a problem as the base object rarely changes so requirign
            //the special case below seemed an acceptable tradeoff

            //Replace translation items
            foreach (var ti in putObject.TranslationItems)
            {
                // First() throws if an incoming item id does not belong to this translation; only
                // Display is taken from each incoming item, so keys are never changed by a put.
                dbObject.TranslationItems.Where(z => z.Id == ti.Id).First().Display = ti.Display;
            }

            //Validate
            //set the original concurrency token from the putobject so that's what's validated in efcore
            ct.Entry(dbObject).OriginalValues["Concurrency"] = putObject.Concurrency;
            await ValidateAsync(dbObject);
            if (HasErrors)
            {
                return null;
            }
            //Concurrency detection still relies on trapping DBUpdateConcurrencyException
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure can also mean the row was deleted in the meantime;
                // re-checking existence decides between NOT_FOUND and CONCURRENCY_CONFLICT.
                if (!(await ExistsAsync(putObject.Id)))
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    //The StaleObject's Put annd Delete both catch the DbUpdateConcurrencyException so
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                return null;
            }

            //LOG EVENT FOR SAVED ITEM            
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);


            return dbObject;
        }//end of put

        //PUT
        internal async Task<bool> PutTranslationItemsDisplayTextAsync(List<NewTextIdConcurrencyTokenItem> inObj, Translation dbParent)
        {
            if (dbParent.Stock == true)
            {
                AddError(ApiErrorCode.INVALID_OPERATION, "object", "TranslationItem is from a Stock translation and cannot be modified");
                return false;
            }

            foreach (var tit in inObj)
            {
                // Filtering by TranslationId as well as Id stops an item of another translation
                // from being edited through this parent.
                var dbObject = await ct.TranslationItem.SingleOrDefaultAsync(z => z.Id == tit.Id && z.TranslationId == dbParent.Id);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND, $"Translation item ID {tit.Id}");
                    return false;
                }

                dbObject.Display = tit.NewText;

                //Set old concurrency token so can detect concurrency on save
                ct.Entry(dbObject).OriginalValues["Concurrency"] = tit.Concurrency;

                //Validate
                if (String.IsNullOrWhiteSpace(tit.NewText))
                {
                    AddError(ApiErrorCode.VALIDATION_REQUIRED, $"Display (NewText) for Id: {tit.Id}");
                }

            }//end foreach tit

            //Concurrency detection still relies on trapping DBUpdateConcurrencyException
            if (HasErrors)
            {
                return false;
            }

            // One SaveChangesAsync covers all items, so either every display text is stored or
            // none is.
            await ct.SaveChangesAsync();


            //LOG EVENT FOR SAVED ITEM        
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbParent.Id, AyaType.Translation, AyaEvent.Modified), ct);



            return true;
        }//end of put
        //DUPLICATE 
        internal async Task<Translation> DuplicateAsync(long id)
        {
            //LOAD ACTUAL SQL
            var dbObject = await ct.Translation.Include("TranslationItems").SingleOrDefaultAsync(z => z.Id == id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            var newObject = new Translation();


            long copyNumber = 0;
            string newUniqueName = string.Empty;
            bool exists = true;
            // The copy number starts at 1, so the first candidate is always a derived name, never
            // the source name; it rises until no translation has that name.
            while (exists)
            {
                newUniqueName = StringUtil.UniqueNameBuilder(dbObject.Name, ++copyNumber, 255);
                exists = await ct.Translation.AnyAsync(z => z.Name == newUniqueName);
            }
            newObject.Name = newUniqueName;

            newObject.BaseLanguage = dbObject.BaseLanguage;

            //Setting to false because there is no way to know if this is a stock translation
            //that was modified so we assume it's user created
            newObject.Stock = false;

            // The copy always starts with CjkIndex off, whatever the source had.
            newObject.CjkIndex = false;

            //set these up to be duplicated for the other object
            foreach (TranslationItem i in dbObject.TranslationItems)
            {
                newObject.TranslationItems.Add(new TranslationItem() { Key = i.Key, Display = i.Display });
            }

            //To make sure the following is a new object
            newObject.Id = 0;
            newObject.Concurrency = 0;

            await ct.Translation.AddAsync(newObject);
            await ct.SaveChangesAsync();

            //LOG EVENT
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            return newObject;
        }


        internal async Task<bool> ImportAsync(JObject o)
        {
            //This is a new display so create and assign
            var t = new Translation();

            //These have to be unique
            string proposedName = (string)o["Name"];
            string newUniqueName = proposedName;
            bool exists = true;
            long copyNumber = 0;
            // Unlike duplicate, the proposed name is tried as is first; only on a clash are
            // numbered names built from it, capped at 255 characters.
            while (exists)
            {
                exists = await ct.Translation.AnyAsync(z => z.Name == newUniqueName);
                if (exists)
                    newUniqueName = StringUtil.UniqueNameBuilder(proposedName, ++copyNumber, 255);
            }

            t.Name = newUniqueName;
            t.BaseLanguage = (string)o["BaseLanguage"];
            // The casts throw if Name, BaseLanguage or CjkIndex is missing or has the wrong JSON
            // type.
            t.CjkIndex = (bool)o["CjkIndex"];

            //invalid to import a stock translation
            t.Stock = false;

            /////////////////////////////////////////////////////////////////
            // CONFIRM VALID
            /////////////////////////////////////////////////////////////////

            var en = await ct.Translation.Include("TranslationItems").SingleOrDefaultAsync(z => z.Id == 1);

            int rcount = en.TranslationItems.Count();
            //locate and copy initial translation which is English at this time
            JArray ja = (JArray)o["TranslationItems"];
            // Only too few items is rejected here; extra entries pass as long as each key is in
            // the reference set, so a duplicated key can make up the count.
            if (ja.Count() < rcount)
            {
                AddError(ApiErrorCode.VALIDATION_FAILED, null, $"TranslationItems incomplete, expected {rcount} but found {ja.Count()}");
                return false;
            }
            foreach (JObject jo in ja)
            {
                //confirm key exists
                string foundKey = (string)jo["Key"];
                string foundDisplay = (string)jo["Display"];
                //Ensure the key entry exists in the EN set and is valid (i.e. whoever did this has not
                //modified or added any new ones)              
                var checkKey = en.TranslationItems.Where(z => z.Key == foundKey).FirstOrDefault();
                // The first unknown key aborts the whole import before anything is added, so no
                // partial translation is stored.
                if (checkKey == null)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, null, $"TranslationItems key {foundKey} is not valid");
                    return false;
                }

                //It's OK, proceed with the import
                //This will add the translation item to ef automatically
                //all relationsihps are established with the collection set
                t.TranslationItems.Add(new TranslationItem() { Key = foundKey, Display = foundDisplay });
            }


            //set
            await ct.Translation.AddAsync(t);
            await ct.SaveChangesAsync();

            //LOG EVENT
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, t.Id, BizType, AyaEvent.Created), ct);
            return true;

        }


        //GET
        internal async Task<Translation> GetAsync(long fetchId)
        {
            return await ct.Translation.Include("TranslationItems").SingleOrDefaultAsync(z => z.Id == fetchId);
        }//end of get



        internal async Task<List<NameIdItem>> GetTranslationListAsync()
        {
            //return this list sorted by name
            var ret = new List<NameIdItem>();

            var results = await ct.Translation.AsNoTracking()
            .OrderBy(z => z.Name)
            .Select(z => new NameIdItem() { Id = z.Id, Name = z.Name })
            .ToListAsync();

            ret = results;

            return ret;
        }

        //Takes a list of keys in and returns a dictionary with all those translations
        internal async Task<List<KeyValuePair<string, string>>> GetSubsetAsync(List<string> param)
        {
            // ToDictionaryAsync keys by Key; the result has one entry per matched key, so missing
            // or repeated keys in param make its count smaller than param's.
            var ret = await ct.TranslationItem.AsNoTracking().Where(z => z.TranslationId == UserTranslationId && param.Contains(z.Key)).ToDictionaryAsync(z => z.Key, z => z.Display);

            // A count mismatch is only logged; callers still get whatever keys were found.
            if (ret.Count != param.Count)
            {
                var logger = AyaNova.Util.ApplicationLogging.CreateLogger<TranslationBiz>();

                //find the invalid ones
                var invalid = param.Where(p => ret.All(p2 => p2.Key != p)).ToList();
                // Duplicates are reported separately because a repeated key also lowers the result
                // count without being invalid.
                var dupes = param.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
                if (invalid.Count > 0)
                {
                    logger.LogWarning("Non existant translation keys requested: " + string.Join(",", invalid));
                }
                if (dupes.Count > 0)
                {
                    logger.LogWarning("Duplicate translation keys requested: " + string.Join(",", dupes));
                }
            }
            return ret.ToList();
        }


        internal static async Task<List<KeyValuePair<string, string>>> GetSpecifiedTranslationSubsetStaticAsync(List<string> param, long translationId)
        {
            //If the translation id is invalid then return the subset for the default translation

            using (AyContext ct = ServiceProviderProvider.DBContext)
            {
                // An unknown translation id falls back to the server default instead of returning
                // an empty set.
                if (!await ct.Translation.AnyAsync(e => e.Id == translationId))
                {
                    translationId = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;
                }

                var ret = await ct.TranslationItem.AsNoTracking().Where(z => z.TranslationId == translationId && param.Contains(z.Key)).ToDictionaryAsync(z => z.Key, z => z.Display);
                return ret.ToList();
            }
        }



        //Takes a list of keys in and returns a dictionary with all those translations
        internal static async Task<Dictionary<string, string>> GetSubsetStaticAsync(List<string> param, long translationId)
        {

            using (AyContext ct = ServiceProviderProvider.DBContext)
            {
                if (!await ct.Translation.AnyAsync(e => e.Id == translationId))
                {
                    translationId = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;
                }

                return await ct.TranslationItem.AsNoTracking().Where(z => z.TranslationId == translationId && param.Contains(z.Key)).ToDictionaryAsync(z => z.Key, z => z.Display);
            }
        }

        //Takes a key in and returns its display text in the specified translation
        internal static async Task<string> GetTranslationStaticAsync(string translationKey, long translationId, AyContext ct) =>
        await ct.TranslationItem.AsNoTracking().Where(z => z.TranslationId == translationId && z.Key == translationKey)
        .Select(z => z.Display)
        .FirstOrDefaultAsync();

        internal static async Task<Dictionary<string, string>> GetSubsetForUserStaticAsync(List<string> param, long userId)
        {
            //get the users translation id
            long translationId = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;
            using (AyContext ct = ServiceProviderProvider.DBContext)
            {
                // SingleAsync throws if the user has no options row or more than one; the default
                // assigned above is always overwritten.
                translationId = await ct.UserOptions.AsNoTracking().Where(z => z.UserId == userId).Select(z => z.TranslationId).SingleAsync();
            }
            var ret = await GetSubsetStaticAsync(param, translationId);

            return ret;
        }

        //Takes a key in and returns its display text in the user's translation
        internal static async Task<string> GetTranslationForUserStaticAsync(string translationKey, long userId)
        {
            //get the users translation id
            long translationId = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;
            using (AyContext ct = ServiceProviderProvider.DBContext)
            {
                translationId = await ct.UserOptions.AsNoTracking().Where(z => z.UserId == userId).Select(z => z.TranslationId).SingleAsync();
            }
            List<string> param = new List<string>() { translationKey };
            var ret = await GetSubsetStaticAsync(param, translationId);
            // A missing key comes back as "??" plus the key, so untranslated text shows up in the
            // output instead of failing.
            if (ret.Count > 0)
                return ret[translationKey];
            else
                return "??" + translationKey;
        }



        //Returns every translation for the key i.e. the key in every server translation
        internal static async Task<Dictionary<long, string>> GetAllTranslationsForKey(string translationKey)
        {
            using (var ct = ServiceProviderProvider.DBContext)
            {
                // Keyed by TranslationId, so this assumes at most one item per key in each
                // translation; a duplicate would throw.
                return await ct.TranslationItem.AsNoTracking().Where(z => z.Key == translationKey).ToDictionaryAsync(z => z.TranslationId, z => z.Display);
            }
        }

        //Determine if target language requires CJK index (Chinese, Japanese, Korean) used for free text search indexing, put here because used by GlobalSearchBiz
        internal static async Task<bool> GetCJKIndexAsync(long translationId, AyContext ct)
        {
            // An unknown id yields false, the default for bool, so no CJK indexing is used.
            bool ret = await ct.Translation.AsNoTracking().Where(z => z.Id == translationId).Select(z => z.CjkIndex).SingleOrDefaultAsync();
            return ret;
        }

        internal static async Task<List<string>> GetKeyListAsync()
        {
            using (var ct = ServiceProviderProvider.DBContext)
            {
                //The base list with translation id 1 (English) is the base language
                return await ct.TranslationItem.AsNoTracking().Where(z => z.TranslationId == 1).OrderBy(z => z.Key).Select(z => z.Key).ToListAsync();

            }

        }

        //DELETE
        internal async Task<bool> DeleteAsync(Translation dbObject)
        {
            //Check to see if delete is valid
            await ValidateCanDeleteAsync(dbObject);
            if (HasErrors)
            {
                return false;
            }

            ct.Translation.Remove(dbObject);

            await ct.SaveChangesAsync();

            //Event Log
            await EventLogProcessor.DeleteObjectLogAsync(UserId, AyaType.Translation, dbObject.Id, dbObject.Name, ct);

            return true;
        }//eom


        private async Task ValidateAsync(Translation proposedObj)

{
    //Name is Required check
    if (String.IsNullOrWhiteSpace(proposedObj.Name))
    {
        AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");
    }

    //name is unique check
    bool nameCheck = await ct.Translation.AnyAsync(z => z.Name == proposedObj.Name && z.Id != proposedObj.Id);
    if (nameCheck)
    {
        AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");
    }

    //Display is required, so if a null(can't add anything to it so it would be null because of the check for differences that removes anything that passed unchanged) was sent default to the Key value
    foreach (var i in proposedObj.TranslationItems.Where(z => string.IsNullOrEmpty(z.Display)))
            {
                i.Display = i.Key;
            }


            //Display is limited to a certain length
    foreach (var i in proposedObj.TranslationItems.Where(z => z.Display.Length > 255))
            {
                i.Display = i.Display.Substring(0, 255);
            }

}

        /// <summary>
        /// Check to see if this can be deleted including cascade  deletion related items etc
        /// </summary>
        /// <param name="inObj">Object to check</param>

private async Task ValidateCanDeleteAsync(Translation inObj)

{
    //invalid to delete a stock translation
    if (inObj.Stock == true)
    {
        AddError(ApiErrorCode.INVALID_OPERATION, null, "Translation is a Stock translation and cannot be deleted");
        return;
    }

    //invalid to delete the current master translation
    if (inObj.Id == ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID)
    {
        AddError(ApiErrorCode.INVALID_OPERATION, null, "Translation is set as the default server translation (AYANOVA_DEFAULT_LANGUAGE_ID) and can not be deleted");
        return;
    }

    //check for relationships and determine if this can be deleted or not
    bool inUse = await ct.UserOptions.AnyAsync(e => e.TranslationId == inObj.Id);
    if (inUse)
    {
        AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, null, "Can't be deleted in use by one or more Users");
    }

}


//Easily convert Name to TranslationId or 0 if no match is found
public async Task<long> TranslationNameToIdAsync(string translationName)
{
    // Returns 0 for no match; callers must treat 0 as not found.
    var query = await ct.Translation.AsNoTracking().FirstOrDefaultAsync(z => z.Name == translationName);
    if (query == null) return 0;
    return query.Id;
}
/// <summary>
/// Easily convert Translation name to ID or the default translation ID if no match is found (for use in main)
/// </summary>
/// <param name="translationName"></param>
/// <returns></returns>
public static async Task<long> TranslationNameToIdStaticAsync(string translationName)
{
    using (AyContext ct = ServiceProviderProvider.DBContext)
    {
        var query = await ct.Translation.AsNoTracking().FirstOrDefaultAsync(z => z.Name == translationName);
        if (query == null)
        {
            // Unlike the instance version, an unknown name falls back to the default translation
            // id.
            return ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;
        }
        else
            return query.Id;
    }
}

public async Task<bool> TranslationExistsAsync(string translationName)
{
    bool translationExists = await ct.Translation.AnyAsync(z => z.Name == translationName);
    return translationExists;
}

public async Task<bool> TranslationExistsAsync(long id)
{
    bool translationExists = await ct.Translation.AnyAsync(z => z.Id == id);
    return translationExists;
}
public static async Task<long> ReturnSpecifiedTranslationIdIfExistsOrDefaultTranslationId(long id, AyContext ct)
{
    bool translationExists = await ct.Translation.AnyAsync(z => z.Id == id);
    // Existence is checked by id only; an unknown id yields the server default.
    if (!translationExists) return ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;
    return id;
}





//return true if exists
public async Task<bool> TranslationItemExistsAsync(long id)
{
    bool foundItem = await ct.TranslationItem.AnyAsync(z => z.Id == id);
    return foundItem;
}


public async Task ValidateTranslationsAsync()
{
    //Make sure the stock translations are all intact and error out if not because this would indicate a problem with seeding
    bool translationExists = await TranslationExistsAsync("en");
    // The four stock translations must exist; startup fails with an exception instead of running
    // with missing seed data.
    if (!translationExists)
        throw new Exception("E1015: stock translation English (en) not found in database!");

    translationExists = await TranslationExistsAsync("es");
    if (!translationExists)
        throw new Exception("E1015: stock translation Spanish (es) not found in database!");

    translationExists = await TranslationExistsAsync("de");
    if (!translationExists)
        throw new Exception("E1015: stock translation German (de) not found in database!");

    translationExists = await TranslationExistsAsync("fr");
    if (!translationExists)
        throw new Exception("E1015: stock translation French (fr) not found in database!");

    //IF there is a requested default other than those four, don't let it be missing
    string t = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION;
    // A configured default outside the four stock names gets its own existence check, so the id
    // lookup below cannot silently return 0.
    if (t != "en" && t != "es" && t != "de" && t != "fr")
    {
        translationExists = await TranslationExistsAsync(ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION);
        if (!translationExists)
            throw new Exception("E1015: stock translation " + ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION + " not found in database!");
    }

    // Runs only after every check above has passed, so the name it looks up exists and the stored
    // default id cannot become 0 from a missing name.
    ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID = await TranslationNameToIdAsync(ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION);



}
}//EOC
}//eons
