/*
 * Brings a PostgreSQL database, reached through an Entity Framework Core context, up to the level
 * in DESIRED_SCHEMA_LEVEL, and builds the tables, indexes, views and routines when the database is
 * empty. CheckAndUpdateAsync stores its logger and context in static fields that ExecQueryAsync
 * and SetSchemaLevelAsync read, so it must run before them. It reads the level from
 * aschemaversion, creating that table at level 0 if it is absent. It then walks numbered blocks in
 * ascending order; each is guarded by currentSchema being below its number and ends by storing the
 * incremented level. Each statement runs on its own open and close of the connection, with no
 * enclosing transaction.
 */
using System;
using System.Threading.Tasks;
using System.Data.Common;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Biz;
using Npgsql;
namespace AyaNova.Util;
//GarroNex SERVER database updating class
//REMEMBER: every schema in here supports upward migration from the previous schema, not downward
public static class AySchema
{
    /// <summary>
    /// Logger from the latest CheckAndUpdateAsync call, used for its debug and information
    /// messages; LogUpdateMessage is handed this same object as an argument rather than reading the
    /// field.
    /// </summary>
    static ILogger log;
    /// <summary>
    /// Context whose connection every schema statement runs on. ExecQueryAsync reads this field
    /// instead of taking a parameter, so it stays null, and any helper call would fail, until
    /// CheckAndUpdateAsync assigns it. PrimeData.PrimeSuperUserAccount receives this same context
    /// at the end of a fresh build.
    /// </summary>
    static AyContext ct;

    //HOW TO MAKE A SCHEMA UPDATE:-
    // - Add code below (example: to take schema from 3 to 4
    //  if (currentSchema < 4) {do your schema update code here }
    // - Last step: Change DESIRED_SCHEMA_LEVEL number appropriately
    internal const long EXPECTED_COLUMN_COUNT = 1389;
    internal const long EXPECTED_INDEX_COUNT = 160;
    internal const long EXPECTED_FOREIGN_KEY_CONSTRAINTS = 204;
    internal const long EXPECTED_VIEWS = 11;
    internal const long EXPECTED_ROUTINES = 2;
    /// <summary>
    /// Level the code brings a database to. The early return compares against it, the last block's
    /// guard reads it in place of a literal, and a stored level above it makes CheckAndUpdateAsync
    /// throw. Each numbered block raises the stored level by exactly one, so an empty database
    /// passes through twenty blocks to reach it.
    /// </summary>
    const int DESIRED_SCHEMA_LEVEL = 20;



#nullable disable
    /// <summary>
    /// Returns once the database is at DESIRED_SCHEMA_LEVEL, or throws. Steps: find or create
    /// aschemaversion, read the level into currentSchema and startingSchema, return early if the
    /// level equals the target, run each block whose number is above the level, reject a level
    /// above the target, and prime a super user only when the run began at level 0. An exception
    /// from any statement propagates unchanged. Statements already run in the failing block stay
    /// applied, because none are wrapped in a transaction, while the stored level still names the
    /// previous block, so the next call enters that block again from its first statement.
    /// </summary>
    public static async Task CheckAndUpdateAsync(AyContext context, ILogger logger)
    {
        // Both statics are set before anything else runs: ExecQueryAsync reads ct and the later
        // log calls read log. A second call replaces the values left by the first.
        log = logger;
        ct = context;
        //Check for aschemaversion table
        bool aySchemaVersionExists = false;
        using (var command = ct.Database.GetDbConnection().CreateCommand())
        {
            // information_schema.tables lists the tables the current role can see, in any schema,
            // so a table named aschemaversion in any visible schema counts as found; only the
            // presence of rows is used, not their content.
            command.CommandText = $"SELECT * FROM information_schema.tables WHERE table_name = 'aschemaversion'";
            // The command was created from the context's own connection, so opening it through the
            // context makes that same connection ready for ExecuteReaderAsync, which needs an open
            // connection.
            await ct.Database.OpenConnectionAsync();
            using (var result = await command.ExecuteReaderAsync())
            {
                // HasRows is true for one or more matches, so a single table or several same-named
                // tables in different schemas both count as existing.
                if (result.HasRows) { aySchemaVersionExists = true; }
                await ct.Database.CloseConnectionAsync();
            }
        }

        //Doesn't exist so create
        if (!aySchemaVersionExists)
        {
            // A missing table means a database this code has not set up yet. The steps below give
            // it level 0, which sends it through every numbered block, the fresh-schema block
            // included.
            log.LogDebug("aschemaversion table not found, creating now");
            using (var command = ct.Database.GetDbConnection().CreateCommand())
            {
                await ct.Database.OpenConnectionAsync();
                // The table has no key and no limit on rows. The code inserts exactly one row
                // here, and the rest depends on that: SetSchemaLevelAsync updates without a WHERE
                // clause, and the read below uses only the first row it gets.
                command.CommandText = $"CREATE TABLE aschemaversion (schema INTEGER NOT NULL, id TEXT NOT NULL);";
                await command.ExecuteNonQueryAsync();
                // The id column receives whatever string Hasher.GenerateSalt returns, placed
                // inside the quoted SQL literal. Starting at schema 0 is what lets the `< 1` guard
                // pass further down.
                command.CommandText = $"insert into aschemaversion (schema, id) values (0,'{Hasher.GenerateSalt()}');";
                await command.ExecuteNonQueryAsync();
                await ct.Database.CloseConnectionAsync();
                // Level 0 makes the fresh-schema block run and set PrimeEmptyDB. startingSchema
                // keeps this starting value while the blocks advance currentSchema.
                startingSchema = currentSchema = 0;
            }
        }
        else
        {
            //Get actual installed schema number
            using (var command = ct.Database.GetDbConnection().CreateCommand())
            {
                log.LogDebug("Fetching current schema version");
                // Only the schema column is fetched; the id column stored beside it is not read
                // here.
                command.CommandText = $"SELECT schema FROM aschemaversion;";
                await ct.Database.OpenConnectionAsync();
                using (var result = await command.ExecuteReaderAsync())
                {
                    // A table that exists but holds no row gives no level. The else branch below
                    // closes the connection and throws, so no block runs against a database whose
                    // level is unknown.
                    if (result.HasRows)
                    {
                        await result.ReadAsync();
                        // Reads the first row only. A stored 5, for example, makes the guards of
                        // blocks 1 to 5 false, so the work starts at block 6.
                        currentSchema = startingSchema = result.GetInt32(0);
                        await ct.Database.CloseConnectionAsync();
                        log.LogDebug("GarroNex schema version is " + currentSchema);
                    }
                    else
                    {
                        // The connection is closed before the throw because the exception leaves
                        // the method and nothing later would close it.
                        await ct.Database.CloseConnectionAsync();
                        throw new Exception("GarroNex->AySchema->CheckAndUpdate: Error reading schema version");
                    }
                }
            }
        }


        // An equal level returns here before PrimeEmptyDB can be set, so an up-to-date database
        // gets no blocks, no level write and no priming.
        if (currentSchema == DESIRED_SCHEMA_LEVEL)
        {
            log.LogDebug("Current schema is at required schema version " + currentSchema);
            return;//no update
        }

        // Also logged when the stored level is above the target. That case then finds every guard
        // false and reaches the throw after the last block without changing anything.
        log.LogInformation("GarroNex database needs to be updated from schema version {0} to version {1}", currentSchema, DESIRED_SCHEMA_LEVEL);


        // Set only inside the fresh-schema block, so it is true exactly when this run started at
        // level 0. It is read after all blocks finish, to add the super user account.
        bool PrimeEmptyDB = false;

        //==================================================================
        //==================================================================
        //           F R E S H    S C H E M A
        //==================================================================
        if (currentSchema < 1)
        {

            // Logs the level this block moves to, currentSchema + 1, which is 1 here.
            LogUpdateMessage(log);

            PrimeEmptyDB = true;
            // The id is a plain INTEGER key with no identity, so any insert has to supply it. Each
            // customerallow flag defaults to false and pairs with a tag array, and
            // workordercompletebyage defaults to a zero interval. The tax code and report
            // reference columns are added later by ALTER, once ataxcode and areport exist, because
            // a foreign key needs its target table to exist first.
            await ExecQueryAsync(@"CREATE TABLE aglobalbizsettings (id INTEGER NOT NULL PRIMARY KEY, webaddress TEXT, phone1 TEXT, phone2 TEXT, emailaddress TEXT, postaddress TEXT, postcity TEXT, postregion TEXT, postcountry TEXT, postcode TEXT, address TEXT, city TEXT, region TEXT, country TEXT, latitude DECIMAL(9,6), longitude DECIMAL(9,6), filtercasesensitive BOOL DEFAULT FALSE, useinventory BOOL DEFAULT TRUE, allowscheduleconflicts BOOL DEFAULT TRUE, workordercompletebyage  INTERVAL NOT NULL DEFAULT '00:00:00', workordertraveldefaultminutes INTEGER NOT NULL DEFAULT 0, worklaborscheduledefaultminutes INTEGER NOT NULL DEFAULT 0, signaturetitle TEXT, signatureheader TEXT, signaturefooter TEXT, customerservicerequestinfotext TEXT, customerallowcsr BOOL DEFAULT FALSE, customerallowcsrintags VARCHAR(255) ARRAY, customerallowcreateunit BOOL DEFAULT FALSE, customerallowcreateunitintags VARCHAR(255) ARRAY, customerallowviewwo BOOL DEFAULT FALSE, customerallowviewwointags VARCHAR(255) ARRAY, customerworkorderreport1tags VARCHAR(255) ARRAY, customerworkorderreport2tags VARCHAR(255) ARRAY, customerworkorderreport3tags VARCHAR(255) ARRAY, customerworkorderreport4tags VARCHAR(255) ARRAY, customerworkorderreport5tags VARCHAR(255) ARRAY, customerallowwowiki BOOL DEFAULT FALSE, customerallowwowikiintags VARCHAR(255) ARRAY, customerallowwoattachments BOOL DEFAULT FALSE, customerallowwoattachmentsintags VARCHAR(255) ARRAY, customerallowusersettings BOOL DEFAULT FALSE, customerallowusersettingsintags VARCHAR(255) ARRAY, customerallownotifyserviceimminent BOOL DEFAULT FALSE, customerallownotifyserviceimminentintags VARCHAR(255) ARRAY, customerallownotifycsraccepted BOOL DEFAULT FALSE, customerallownotifycsracceptedintags VARCHAR(255) ARRAY, customerallownotifycsrrejected BOOL DEFAULT FALSE, customerallownotifycsrrejectedintags VARCHAR(255) ARRAY, customerallownotifywocreated BOOL DEFAULT FALSE, customerallownotifywocreatedintags VARCHAR(255) ARRAY, customerallownotifywocompleted BOOL DEFAULT FALSE, customerallownotifywocompletedintags VARCHAR(255) ARRAY)");


            // Only active is required. backuptime, backupsetstokeep and backupattachments may be
            // NULL, and the INTEGER id again has no generator, so it is supplied by whoever
            // inserts the row.
            await ExecQueryAsync(@"CREATE TABLE aglobalopsbackupsettings (id INTEGER NOT NULL PRIMARY KEY, active BOOL NOT NULL, backuptime TIMESTAMPTZ, backupsetstokeep int, backupattachments BOOL)");

            // connectionsecurity is NOT NULL with default 0, so a row inserted without it stores
            // 0. smtpserverport is nullable, and the id follows the same non-generated INTEGER
            // pattern as the two settings tables above.
            await ExecQueryAsync(@"CREATE TABLE aglobalopsnotificationsettings (id INTEGER NOT NULL PRIMARY KEY, smtpdeliveryactive BOOL NOT NULL, smtpserveraddress TEXT, smtpaccount TEXT, smtppassword TEXT, connectionsecurity INTEGER NOT NULL default 0, smtpserverport INTEGER, notifyfromaddress TEXT, garronexserverurl TEXT)");

            //EVENT LOG
            //comment: connected system objects are optional per whether the object instance or class was activated
            //comment: everything but the ayaobjectid is optional, since the object may no longer exist(was deleted) or be replaced by a new one, for example with a scheduled job.  The best thing is that the type and event and name were captured enough to describe the log entry.
            await ExecQueryAsync(@"CREATE TABLE aevent (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, created TIMESTAMPTZ NOT NULL, userid BIGINT NOT NULL,ayid BIGINT NOT NULL, ayatype INTEGER NOT NULL, ayevent INTEGER NOT NULL, textra VARCHAR(255))");
            // Composite index, object id first and type second. It serves filters on both columns,
            // and also filters on ayid alone because ayid is the leading column. userid gets its
            // own index next.
            await ExecQueryAsync(@"CREATE INDEX idx_aevent_ayid_aType ON aevent (ayid, ayatype);");
            await ExecQueryAsync(@"CREATE INDEX idx_aevent_userid ON aevent (userid);");


            //METRICS
            //metricMM is RAM
            await ExecQueryAsync(@"CREATE TABLE ametricmm (t TIMESTAMPTZ NOT NULL, allocated BIGINT,workingset BIGINT,privatebytes BIGINT,cpu double precision)");

            //metricDD is size of DB and data storage
            await ExecQueryAsync(@"CREATE TABLE ametricdd (t TIMESTAMPTZ NOT NULL, dbtotalsize BIGINT, attachmentfilesize BIGINT, attachmentfilecount BIGINT, attachmentfilesavailablespace BIGINT, utilityfilesize BIGINT, utilityfilecount BIGINT, utilityfilesavailablespace BIGINT)");

            //SEARCH ENGINE


            //Search dictionary table
            await ExecQueryAsync(@"CREATE TABLE asearchdictionary (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, word VARCHAR(255) NOT NULL UNIQUE)");

            //Search key table
            await ExecQueryAsync(@"CREATE TABLE asearchkey (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, wordid BIGINT NOT NULL REFERENCES asearchdictionary (id), objectid BIGINT NOT NULL, atype INTEGER NOT NULL)");
            // The search index is a dictionary of unique words plus one asearchkey row per word
            // per object; this index serves lookups by word. The procedure below raises on an
            // object id or type of 0 and can first delete the object's keys. Then, for each word,
            // it reuses the dictionary id or inserts the word, and ON CONFLICT, which relies on
            // the UNIQUE on word, still returns the id. For {pump, valve, pump} on object 12 it
            // adds three key rows, two of them for pump, since asearchkey has no uniqueness rule.
            await ExecQueryAsync(@"CREATE INDEX idx_asearchkey_wordid ON asearchkey (wordid);");

            //The index builder procedure
            await ExecQueryAsync(@"
CREATE OR REPLACE PROCEDURE public.aydosearchindex(
	wordlist TEXT[],
	ayobjectid BIGINT,
	ayatype INTEGER,
	cleanfirst boolean)
LANGUAGE 'plpgsql'

AS $BODY$DECLARE
 s TEXT;
 wordid BIGINT;
BEGIN
  IF ayobjectid=0 THEN
	RAISE EXCEPTION 'Bad object id --> %', ayobjectid;
  END IF;
  
    IF ayatype=0 THEN
	RAISE EXCEPTION 'Bad object type --> %', ayatype;
  END IF;
	  
  IF cleanfirst=true THEN
	delete from asearchkey where objectid=ayobjectid and atype=ayatype;
  END IF;

	FOREACH s IN ARRAY wordlist
	LOOP 	
		SELECT id INTO wordid FROM asearchdictionary WHERE word = s;		
		IF wordid IS NULL THEN
			insert into asearchdictionary (word) values(s) on conflict (word) do update set word=excluded.word returning id into wordid;
			insert into asearchkey (wordid,objectid,atype) values(wordid,ayobjectid,ayatype);
		ELSE
			insert into asearchkey (wordid,objectid,atype) values(wordid,ayobjectid,ayatype);
		END IF;
   END LOOP;
END;
$BODY$;
");

            await ExecQueryAsync(@"
CREATE OR REPLACE FUNCTION PUBLIC.AYGETNAME(IN AYOBJECTID BIGINT, IN AYATYPE INTEGER,TRANSLATIONID integer) RETURNS TEXT AS $BODY$
DECLARE
  aytable TEXT DEFAULT '';
  aynamecolumn TEXT DEFAULT 'name';  
  aytkey TEXT DEFAULT 'no';
  returnstr TEXT DEFAULT '';
BEGIN	
	case ayatype
        when 0 then aytkey= 'NoType';
        when 1 then aytkey= 'Global';
		when 2 then return 'FormUserOptions';
		when 3 then aytable = 'auser';
        when 4 then aytkey= 'ServerState';
		when 5 then aytkey= 'License';
		when 6 then aytkey= 'LogFile';
		when 7 then aytkey= 'PickListTemplate';
        when 8 then aytable = 'acustomer';
		when 9 then aytkey= 'ServerJob';
        when 10 then aytable = 'acontract';
		when 11 then aytkey= 'TrialSeeder';
		when 12 then aytkey= 'ServerMetrics';
        when 13 then aytable =  'atranslation';
		when 14 then aytkey= 'UserOptions';
        when 15 then aytable = 'aheadoffice';
        when 16 then aytable = 'aloanunit';
        when 17 then aytable = 'afileattachment'; aynamecolumn ='displayfilename';
        when 18 then aytable = 'adatalistsavedfilter';
        when 19 then aytable = 'aformcustom'; aynamecolumn = 'formkey';
        when 20 then aytable = 'apart';
        when 21 then aytable = 'apm'; aynamecolumn ='serial';
        when 22 then aytkey= 'PMItem';
        when 23 then aytkey= 'WorkOrderItemExpense';
        when 24 then aytkey= 'WorkOrderItemLabor';
        when 25 then aytable = 'aproject';
        when 26 then aytable = 'apurchaseorder'; aynamecolumn = 'serial';
        when 27 then aytable = 'aquote'; aynamecolumn = 'serial';
        when 28 then aytkey= 'QuoteItem';
        when 29 then aytkey= 'WorkOrderItemLoan';
        when 30 then aytkey= 'WorkOrderItemPart';
        when 31 then aytable = 'aunit'; aynamecolumn = 'serial';
        when 32 then aytable = 'aunitmodel'; aynamecolumn = 'name';
        when 33 then aytable = 'avendor';
        when 34 then aytable = 'aworkorder'; aynamecolumn = 'serial';
        when 35 then aytkey= 'WorkOrderItem';
        when 36 then aytkey= 'WorkOrderItemExpense';
        when 37 then aytkey= 'WorkOrderItemLabor';
        when 38 then aytkey= 'WorkOrderItemLoan';
        when 39 then aytkey= 'WorkOrderItemPart';
        when 40 then aytkey= 'WorkOrderItemPartRequest';
        when 41 then aytkey= 'WorkOrderItemScheduledUser';
        when 42 then aytkey= 'WorkOrderItemTask';
        when 43 then aytkey= 'WorkOrderItemTravel';
        when 44 then aytkey= 'WorkOrderItemUnit';
        when 45 then aytkey= 'WorkOrderItemScheduledUser';
        when 46 then aytkey= 'WorkOrderItemTask';
		when 47 then aytkey= 'GlobalOps';
		when 48 then aytkey= 'BizMetrics';
		when 49 then aytkey= 'Backup';
		when 50 then aytable = 'ainappnotification';
		when 51 then aytkey= 'NotifySubscription';
        when 52 then aytable = 'areminder';
        when 53 then aytkey= 'UnitMeterReading';
        when 54 then aytable = 'acustomerservicerequest';
		when 56 then aytkey= 'OpsNotificationSettings';
        when 57 then aytable = 'areport';
		when 58 then aytkey= 'DashBoardView';
		when 59 then aytable = 'acustomernote';	 aynamecolumn = 'notedate';
        when 60 then aytable = 'amemo';
        when 61 then aytable = 'areview';
        when 62 then aytable = 'aservicerate';
        when 63 then aytable = 'atravelrate';
        when 64 then aytable = 'ataxcode';
        when 65 then aytable = 'apartassembly';
        when 66 then aytable = 'apartwarehouse';
        when 67 then aytable = 'apartinventory'; aynamecolumn='description';
        when 68 then return format('DataListColumnView %L', ayobjectid);
        when 71 then aytable = 'aworkorderstatus';
        when 72 then aytable = 'ataskgroup';
        when 73 then aytkey= 'WorkOrderItemOutsideService';
        when 74 then aytable = 'aworkorderitempriority';
        when 75 then aytable = 'aworkorderitemstatus';
        when 76 then aytkey= 'WorkOrderItemTravel';
        when 77 then aytkey= 'QuoteItemUnit';
        when 78 then aytable = 'aquotestatus';
        when 79 then aytkey= 'WorkOrderItemOutsideService';
        when 80 then aytkey= 'WorkOrderItemExpense';
        when 81 then aytkey= 'WorkOrderItemLabor';
        when 82 then aytkey= 'WorkOrderItemLoan';
        when 83 then aytkey= 'WorkOrderItemPart';
        when 84 then aytkey= 'CustomerNotifySubscription';
        when 85 then aytkey= 'WorkOrderItemScheduledUser';
        when 86 then aytkey= 'WorkOrderItemTask';
        when 87 then aytkey= 'WorkOrderItemTravel';
        when 88 then aytkey= 'WorkOrderItemUnit';
        when 89 then aytkey= 'WorkOrderItemOutsideService';        
        when 90 then aytkey= 'PartInventoryDataList';  
		   else
	    	  RETURN returnstr;
    end case;
    
	IF aytkey='no' then		
		EXECUTE format('SELECT %I FROM %I WHERE id = %L', aynamecolumn, aytable, ayobjectid) INTO returnstr;
	else
		EXECUTE format('select display from atranslationitem where translationid=%L and key=%L', TRANSLATIONID, aytkey) INTO returnstr;	
	END if;
    RETURN returnstr;
END;
$BODY$ LANGUAGE PLPGSQL STABLE");

            //======
            //Translation: translation file table
            await ExecQueryAsync(@"CREATE TABLE atranslation (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, baselanguage TEXT NOT NULL, stock BOOL, cjkindex BOOL default false)");

            //Translation: translation Item table
            await ExecQueryAsync(@"CREATE TABLE atranslationitem (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, translationid BIGINT NOT NULL REFERENCES atranslation (id), key TEXT NOT NULL, display TEXT NOT NULL)");
            // Key lookups use this index. It is not unique, so a key can appear once per
            // translation and even more than once within one translation. The PrimeTranslations
            // call that follows comes after both translation tables exist, and auseroptions below
            // references atranslation, so these tables are created first.
            await ExecQueryAsync(@"CREATE INDEX idx_atranslationitem_key ON atranslationitem (key)");

            //TRANSLATION PRIME LOAD
            await PrimeData.PrimeTranslations();

            //AUTH USERS----------------------
            //NOTE LOGIN HERE IS TYPICALLY THE EMAIL ADDRESS AND MUST BE UNIQUE
            await ExecQueryAsync(@"CREATE TABLE auser (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, active BOOL NOT NULL, name TEXT NOT NULL UNIQUE, lastlogin TIMESTAMPTZ, login TEXT NOT NULL UNIQUE, password TEXT NOT NULL, salt TEXT NOT NULL, roles INTEGER NOT NULL, currentauthtoken TEXT, dlkey TEXT, dlkeyexpire TIMESTAMPTZ, totpsecret TEXT, temptoken TEXT, twofactorenabled BOOL, passwordresetcode TEXT, passwordresetcodeexpire TIMESTAMPTZ, usertype INTEGER NOT NULL, employeenumber TEXT, notes TEXT, customerid BIGINT, headofficeid BIGINT, vendorid BIGINT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY)");
            // One options row per user: userid is UNIQUE and the row is removed with its user by
            // ON DELETE CASCADE, while translationid must name an existing translation. In auser
            // just above, customerid, headofficeid and vendorid are created without foreign keys;
            // ALTER statements add those keys once acustomer, aheadoffice and avendor exist.
            await ExecQueryAsync(@"CREATE TABLE auseroptions (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, userid BIGINT NOT NULL UNIQUE REFERENCES auser (id) ON DELETE CASCADE, translationid BIGINT NOT NULL REFERENCES atranslation (id), languageoverride TEXT, timezoneoverride TEXT, currencyname TEXT, hour12 BOOL NOT NULL, emailaddress TEXT, phone1 TEXT, phone2 TEXT, phone3 TEXT, mapurltemplate TEXT, uicolor VARCHAR(12) NOT NULL default '#ffffff')");



            //LICENSE
            await ExecQueryAsync(@"CREATE TABLE alicense (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, licenseagree BOOL NOT NULL, dbid TEXT, key TEXT NOT NULL)");
            //FILES


            await ExecQueryAsync(@"CREATE TABLE afileattachment (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, attachtoobjectid BIGINT NOT NULL, attachtoatype INTEGER NOT NULL, attachedbyuserid BIGINT NOT NULL REFERENCES auser (id), storedfilename TEXT NOT NULL, displayfilename TEXT NOT NULL, contenttype TEXT, lastmodified TIMESTAMPTZ NOT NULL, notes TEXT, exists BOOL NOT NULL, size BIGINT NOT NULL)");
            // Index on storedfilename for finding a row from its stored file name. The composite
            // index after it serves listing the attachments of one object by id and type together.
            // AYGETNAME reads displayfilename for this table.
            await ExecQueryAsync(@"CREATE INDEX idx_afileattachment_storedfilename ON afileattachment (storedfilename);");
            await ExecQueryAsync(@"CREATE INDEX idx_afileattachment_attachtoobjectid_attachtoatype ON afileattachment (attachtoobjectid, attachtoatype );");


            //JOB Q

            await ExecQueryAsync(@"CREATE TABLE aopsjob (gid uuid PRIMARY KEY, name TEXT NOT NULL, created TIMESTAMPTZ NOT NULL, exclusive BOOL NOT NULL, startafter TIMESTAMPTZ NOT NULL, jobtype INTEGER NOT NULL, subtype INTEGER, objectid BIGINT, atype INTEGER, jobstatus INTEGER NOT NULL, jobinfo TEXT)");
            // jobid in the log has no foreign key to aopsjob, so the database neither checks nor
            // removes log rows when a job row changes. Both tables use uuid keys with no default,
            // so the inserting code supplies them.
            await ExecQueryAsync(@"CREATE TABLE aopsjoblog (gid uuid PRIMARY KEY, jobid uuid NOT NULL, created TIMESTAMPTZ NOT NULL, statustext TEXT NOT NULL)");

            //USER OPTIONS
            //Datalist saved user filters
            await ExecQueryAsync(@"CREATE TABLE adatalistsavedfilter (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, userid BIGINT NOT NULL, name TEXT NOT NULL, public BOOL NOT NULL, defaultfilter BOOL NOT NULL, listkey VARCHAR(255) NOT NULL, filter TEXT)");
            //Datalist user column views
            await ExecQueryAsync(@"CREATE TABLE adatalistcolumnview (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, userid BIGINT NOT NULL, listkey VARCHAR(255) NOT NULL, columns TEXT, sort TEXT)");

            //NORMALIZED BIZ TAGS
            await ExecQueryAsync(@"CREATE TABLE atag (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, refcount BIGINT NOT NULL)");

            //CUSTOM FORMS
            await ExecQueryAsync(@"CREATE TABLE aformuseroptions (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, userid BIGINT NOT NULL REFERENCES auser ON DELETE CASCADE, formkey VARCHAR(255) NOT NULL, options TEXT NOT NULL)");
            // UNIQUE(formkey) allows one custom template per form key. AYGETNAME uses formkey as
            // this table's display value, since the table has no name column.
            await ExecQueryAsync(@"CREATE TABLE aformcustom (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, formkey VARCHAR(255) NOT NULL, template TEXT, UNIQUE(formkey))");

            //PickList templates
            await ExecQueryAsync(@"CREATE TABLE apicklisttemplate (id INTEGER NOT NULL PRIMARY KEY, template TEXT)");

            //BIZ OBJECTS


            await ExecQueryAsync(@"CREATE TABLE aservicerate (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, accountnumber TEXT, unit TEXT, contractonly BOOL NOT NULL, cost DECIMAL(28,8) NOT NULL default 0, charge DECIMAL(28,8) NOT NULL default 0)");

            // Same shape as aservicerate above: unique name, required contractonly flag, and cost
            // and charge as DECIMAL(28,8) defaulting to 0.
            await ExecQueryAsync(@"CREATE TABLE atravelrate (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, accountnumber TEXT, unit TEXT, contractonly BOOL NOT NULL, cost DECIMAL(28,8) NOT NULL default 0, charge DECIMAL(28,8) NOT NULL default 0)");

            // Tax percentages are DECIMAL(10,5), so up to five decimal places and five integer
            // digits, both defaulting to 0; taxontax defaults to false.
            await ExecQueryAsync(@"CREATE TABLE ataxcode (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, taxapct DECIMAL(10,5) NOT NULL default 0, taxbpct DECIMAL(10,5) NOT NULL default 0, taxontax BOOL NOT NULL default false)");
            // Added here rather than in the earlier CREATE because ataxcode did not exist when
            // aglobalbizsettings was built. All three columns are nullable and reference
            // ataxcode's primary key.
            await ExecQueryAsync(@"ALTER TABLE aglobalbizsettings ADD column taxpartpurchaseid BIGINT REFERENCES ataxcode, ADD column taxpartsaleid BIGINT REFERENCES ataxcode, ADD column taxratesaleid BIGINT REFERENCES ataxcode");


            // Sender and recipient must both be existing users and neither reference cascades, so
            // deleting a user who still appears on an amemo row is rejected. viewed and replied
            // default to false.
            await ExecQueryAsync(@"CREATE TABLE amemo (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, sent TIMESTAMPTZ NOT NULL, viewed BOOL default false, replied BOOL default false, fromid BIGINT NOT NULL REFERENCES auser(id), toid BIGINT NOT NULL REFERENCES auser(id) )");

            // Reminder rows are deleted with their user. color defaults to '#ffffff'. The three
            // indexes below let queries filter by user, start date or stop date, each on its own.
            await ExecQueryAsync(@"CREATE TABLE areminder (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, startdate TIMESTAMPTZ NOT NULL, stopdate TIMESTAMPTZ NOT NULL, userid BIGINT NOT NULL REFERENCES auser(id) ON DELETE CASCADE, color VARCHAR(12) NOT NULL default '#ffffff')");
            await ExecQueryAsync(@"CREATE INDEX idx_areminder_userid ON areminder (userid);");
            await ExecQueryAsync(@"CREATE INDEX idx_areminder_startdate ON areminder (startdate);");
            await ExecQueryAsync(@"CREATE INDEX idx_areminder_stopdate ON areminder (stopdate);");

            // areview rows cascade with userid, but assignedbyuserid has no cascade, so deleting a
            // user who still appears there as assigner is rejected. objectid and atype carry no
            // foreign key, so a row can point at any kind of object.
            await ExecQueryAsync(@"CREATE TABLE areview (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, reviewdate TIMESTAMPTZ NOT NULL, completeddate TIMESTAMPTZ NULL, completionnotes TEXT, userid BIGINT NOT NULL REFERENCES auser(id) ON DELETE CASCADE, assignedbyuserid BIGINT NOT NULL REFERENCES auser(id), atype INTEGER NOT NULL, objectid BIGINT NOT NULL)");
            // Serves lookups by target object and type together; as the leading column, objectid
            // also serves lookups by object alone. The following indexes cover user and both
            // dates.
            await ExecQueryAsync(@"CREATE INDEX idx_areview_objectid_atype ON areview (objectid, atype );");
            await ExecQueryAsync(@"CREATE INDEX idx_areview_userid ON areview (userid);");
            await ExecQueryAsync(@"CREATE INDEX idx_areview_reviewdate ON areview (reviewdate);");
            await ExecQueryAsync(@"CREATE INDEX idx_areview_completeddate ON areview (completeddate);");




            // The override percentages and types are required and have no defaults, so inserts
            // must give all six; responsetime is a required interval. Customers, head offices and
            // units reference contracts, and the rate and override tables below cascade away with
            // their contract.
            await ExecQueryAsync(@"CREATE TABLE acontract (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, responsetime INTERVAL NOT NULL, contractserviceratesonly BOOL NOT NULL, contracttravelratesonly BOOL NOT NULL, partsoverridepct DECIMAL(10,5) NOT NULL, partsoverridetype INTEGER NOT NULL, serviceratesoverridepct DECIMAL(10,5) NOT NULL, serviceratesoverridetype INTEGER NOT NULL, travelratesoverridepct DECIMAL(10,5) NOT NULL, travelratesoverridetype INTEGER NOT NULL, alertnotes text )");

            // chk_contract_valid lets a customer have no contract, but once contractid is set,
            // contractexpires must be set as well. Contract 3 with a NULL expiry fails the check;
            // both NULL passes. headofficeid is added by ALTER after aheadoffice exists.
            await ExecQueryAsync(@"CREATE TABLE acustomer (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, webaddress TEXT, alertnotes TEXT, billheadoffice BOOL, technotes TEXT, accountnumber TEXT, contractexpires TIMESTAMPTZ NULL, contractid BIGINT NULL REFERENCES acontract(id), phone1 TEXT, phone2 TEXT, phone3 TEXT, phone4 TEXT, phone5 TEXT, emailaddress TEXT, postaddress TEXT, postcity TEXT, postregion TEXT, postcountry TEXT, postcode TEXT, address TEXT, city TEXT, region TEXT, country TEXT, latitude DECIMAL(9,6), longitude DECIMAL(9,6), CONSTRAINT chk_contract_valid CHECK((contractid IS NULL) OR (contractid IS NOT NULL AND contractexpires IS NOT NULL)) )");

            // auser.customerid gets its foreign key only now that acustomer exists; PostgreSQL
            // picks the constraint name.
            await ExecQueryAsync(@"ALTER TABLE auser ADD FOREIGN KEY (customerid) REFERENCES acustomer(id)");

            // A note needs an existing customer and an existing user, and neither reference
            // cascades. AYGETNAME uses notedate as the display value here.
            await ExecQueryAsync(@"CREATE TABLE acustomernote (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, customerid BIGINT NOT NULL REFERENCES acustomer(id), userid BIGINT NOT NULL REFERENCES auser(id), notedate TIMESTAMPTZ NOT NULL, notes TEXT, tags VARCHAR(255) ARRAY )");

            //CONTRACT GROUNDWORK
            //NOTE: these are at the same level as the contract and not attached specifically since they 
            //split off into different tables down the road but the base Contract object is still referenced/updated
            await ExecQueryAsync(@"CREATE TABLE acontractservicerate (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, contractid BIGINT NOT NULL REFERENCES acontract ON DELETE CASCADE, servicerateid BIGINT NOT NULL REFERENCES aservicerate )");
            // These link rows cascade with their contract, but a rate that is still linked cannot
            // be deleted. The three override tables below accept only overridetype 1 or 2, because
            // the check requires a value above 0 and below 3.
            await ExecQueryAsync(@"CREATE TABLE acontracttravelrate (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, contractid BIGINT NOT NULL REFERENCES acontract ON DELETE CASCADE, travelrateid BIGINT NOT NULL REFERENCES atravelrate )");

            //Part markup
            await ExecQueryAsync(@"CREATE TABLE acontractpartoverride (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, contractid BIGINT NOT NULL REFERENCES acontract ON DELETE CASCADE,  overridepct DECIMAL(10,5) NOT NULL, overridetype INTEGER NOT NULL CONSTRAINT chk_overridetype_valid CHECK (overridetype > 0 AND overridetype < 3), tags VARCHAR(255) ARRAY)");

            //Service rate markup
            await ExecQueryAsync(@"CREATE TABLE acontractservicerateoverride (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, contractid BIGINT NOT NULL REFERENCES acontract ON DELETE CASCADE,  overridepct DECIMAL(10,5) NOT NULL, overridetype INTEGER NOT NULL CONSTRAINT chk_overridetype_valid CHECK (overridetype > 0 AND overridetype < 3), tags VARCHAR(255) ARRAY)");

            //Travel rate markup
            await ExecQueryAsync(@"CREATE TABLE acontracttravelrateoverride (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, contractid BIGINT NOT NULL REFERENCES acontract ON DELETE CASCADE,  overridepct DECIMAL(10,5) NOT NULL, overridetype INTEGER NOT NULL CONSTRAINT chk_overridetype_valid CHECK (overridetype > 0 AND overridetype < 3), tags VARCHAR(255) ARRAY)");


            // Carries the same contract rule as acustomer, so a head office with a contract must
            // also have a contract expiry.
            await ExecQueryAsync(@"CREATE TABLE aheadoffice (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY,webaddress TEXT, accountnumber TEXT, contractexpires TIMESTAMPTZ NULL, contractid BIGINT NULL REFERENCES acontract(id), phone1 TEXT, phone2 TEXT, phone3 TEXT, phone4 TEXT, phone5 TEXT, emailaddress TEXT, postaddress TEXT, postcity TEXT, postregion TEXT, postcountry TEXT, postcode TEXT, address TEXT, city TEXT, region TEXT, country TEXT, latitude DECIMAL(9,6), longitude DECIMAL(9,6), CONSTRAINT chk_contract_valid CHECK((contractid IS NULL) OR (contractid IS NOT NULL AND contractexpires IS NOT NULL))  )");

            // Nullable link from a customer to its head office. It is added now because acustomer
            // was created before aheadoffice.
            await ExecQueryAsync(@"ALTER TABLE acustomer ADD column headofficeid BIGINT NULL REFERENCES aheadoffice");
            await ExecQueryAsync(@"ALTER TABLE auser ADD FOREIGN KEY (headofficeid) REFERENCES aheadoffice(id)");

            // Parts, unit models, units, purchase orders and outside service lines all reference
            // avendor, so vendors are created before those tables. The next statement gives
            // auser.vendorid its key.
            await ExecQueryAsync(@"CREATE TABLE avendor (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, webaddress TEXT, alertnotes TEXT, accountnumber TEXT,  contact TEXT, contactnotes TEXT, phone1 TEXT, phone2 TEXT, phone3 TEXT, phone4 TEXT, phone5 TEXT, emailaddress TEXT, postaddress TEXT, postcity TEXT, postregion TEXT, postcountry TEXT, postcode TEXT, address TEXT, city TEXT, region TEXT, country TEXT, latitude DECIMAL(9,6), longitude DECIMAL(9,6))");

            await ExecQueryAsync(@"ALTER TABLE auser ADD FOREIGN KEY (vendorid) REFERENCES avendor(id)");


            // The manufacturer, wholesaler and alternative wholesaler columns all reference
            // avendor with no cascade. cost and retail are required with no default. Block 20
            // later resets the type of these two columns, which is why it first drops the views
            // that read them.
            await ExecQueryAsync(@"CREATE TABLE apart (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, description TEXT, manufacturerid BIGINT REFERENCES avendor, manufacturernumber TEXT, wholesalerid BIGINT REFERENCES avendor, wholesalernumber TEXT, alternativewholesalerid BIGINT REFERENCES avendor, alternativewholesalernumber TEXT, cost DECIMAL(28,8) NOT NULL, retail DECIMAL(28,8) NOT NULL, unitofmeasure TEXT, upc TEXT  )");
            await ExecQueryAsync(@"CREATE TABLE apartwarehouse (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY)");
            // Seeds a warehouse named Default. As the first row of a new identity column it takes
            // the first generated id, 1 by default. Part, request and purchase order lines need a
            // warehouse id that is NOT NULL, so this row gives a fresh database one to use.
            await ExecQueryAsync(@"INSERT INTO apartwarehouse(name, active, tags) VALUES ('Default', true,'{}');");
            // A serial may repeat across parts but not within one part, because of
            // unq_partserialpart. Deleting a part removes its serials.
            await ExecQueryAsync(@"CREATE TABLE apartserial (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, serial TEXT NOT NULL, partid BIGINT NOT NULL REFERENCES apart ON DELETE CASCADE, CONSTRAINT unq_partserialpart UNIQUE (partid, serial) )");

            await ExecQueryAsync(@"CREATE TABLE apartassembly (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY )");
            // An assembly lists each part once, through the unique pair, with a quantity that
            // defaults to 1; rows are removed with either the assembly or the part.
            await ExecQueryAsync(@"CREATE TABLE apartassemblyitem (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, partassemblyid BIGINT NOT NULL REFERENCES apartassembly ON DELETE CASCADE, partid BIGINT NOT NULL REFERENCES apart ON DELETE CASCADE, quantity DECIMAL(19,5) NOT NULL default 1, CONSTRAINT unq_partassemblypart UNIQUE (partid, partassemblyid) )");

            /*
             * When a part enters or leaves a warehouse we create a part inventory object
             * This lets us keep track of it's quantity at any point historically rather than having to sum up and adjust every time and the reason gets attached
            */
            await ExecQueryAsync(@"CREATE TABLE apartinventory (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, description TEXT NOT NULL, entrydate TIMESTAMPTZ NOT NULL, lastentrydate TIMESTAMPTZ NULL, partid BIGINT NOT NULL REFERENCES apart, partwarehouseid BIGINT NOT NULL REFERENCES apartwarehouse, sourcetype INTEGER, sourceid BIGINT, quantity DECIMAL(19,5) NOT NULL, balance DECIMAL(19,5) NOT NULL, lastbalance DECIMAL(19,5) NULL, CONSTRAINT unq_partinventory UNIQUE (partid, partwarehouseid, entrydate, balance), CONSTRAINT unq_partinventory_previous_values UNIQUE (partid, partwarehouseid, lastentrydate, lastbalance), CONSTRAINT fk_partinventory_self FOREIGN KEY (partid, partwarehouseid, lastentrydate, lastbalance) REFERENCES apartinventory(partid, partwarehouseid, entrydate, balance), CONSTRAINT chk_partinventory_valid_balance CHECK(balance >= 0 AND (balance = COALESCE(lastbalance, 0) + quantity)), CONSTRAINT chk_partinventory_valid_dates_sequence CHECK(lastentrydate < entrydate), CONSTRAINT chk_partinventory_valid_previous_columns CHECK((lastentrydate IS NULL AND lastbalance IS NULL) OR (lastentrydate IS NOT NULL AND lastbalance IS NOT NULL)), CONSTRAINT chk_partinventory_valid_source CHECK((sourcetype IS NULL AND sourceid IS NULL) OR (sourcetype IS NOT NULL AND sourceid IS NOT NULL))  )");


            //VIEW: view to show current inventory for a part in each warehouse
            await ExecQueryAsync(@"CREATE VIEW vpartinventorynow AS WITH T AS (SELECT *, ROW_NUMBER() OVER(PARTITION BY partid, partwarehouseid ORDER BY entrydate DESC) AS rn FROM apartinventory) SELECT * FROM T WHERE rn = 1");

            // apartinventory above is a ledger. Each row's balance must equal lastbalance (0 when
            // NULL) plus quantity and stay at or above 0. lastentrydate and lastbalance must match
            // the entrydate and balance of an earlier row for the same part and warehouse, and at
            // most one row may follow any given row. Example: receiving 10 gives balance 10 with
            // both fields NULL; using 3 references that row and gives 7; using 8 after that would
            // give -1 and is rejected. vpartinventorynow keeps only the newest row per part and
            // warehouse.
            await ExecQueryAsync(@"CREATE TABLE apartstocklevel (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, partwarehouseid BIGINT NOT NULL REFERENCES apartwarehouse ON DELETE CASCADE, partid BIGINT NOT NULL REFERENCES apart ON DELETE CASCADE, minimumquantity DECIMAL(19,5) NOT NULL default 1, CONSTRAINT unq_partstocklevel_part_warehouse UNIQUE (partid, partwarehouseid) )");

            // projectoverseerid is an optional user reference; project names are unique.
            await ExecQueryAsync(@"CREATE TABLE aproject (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, datestarted TIMESTAMPTZ NULL, datecompleted TIMESTAMPTZ NULL, projectoverseerid BIGINT NULL REFERENCES auser(id), accountnumber TEXT)");


            // serial is GENERATED BY DEFAULT, so it numbers itself but accepts an explicit value
            // on insert, unlike id, which is GENERATED ALWAYS. status is nullable; a given value
            // must lie from 1 to 6, and NULL passes the check.
            await ExecQueryAsync(@"CREATE TABLE apurchaseorder (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, serial BIGINT GENERATED BY DEFAULT AS IDENTITY NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, vendormemo TEXT, dropshiptocustomerid BIGINT REFERENCES acustomer, referencenumber TEXT, vendorid BIGINT NOT NULL REFERENCES avendor, ordereddate TIMESTAMPTZ, expectedreceivedate TIMESTAMPTZ, status integer CONSTRAINT chk_status_valid CHECK (status > 0 AND status < 7), projectid BIGINT REFERENCES aproject, text1 TEXT, text2 TEXT  )");

            // Items cascade with their purchase order, and the ordered and received quantities
            // default to 0. The link to a work order part request is added by ALTER once that
            // table exists. This forms a two-way reference with
            // aworkorderitempartrequest.purchaseorderitemid, and each side is set to NULL when the
            // row on the other side is deleted.
            await ExecQueryAsync(@"CREATE TABLE apurchaseorderitem (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, purchaseorderid BIGINT NOT NULL REFERENCES apurchaseorder ON DELETE CASCADE, partid BIGINT NOT NULL REFERENCES apart, partwarehouseid BIGINT NOT NULL REFERENCES apartwarehouse, quantityordered DECIMAL(19,5) NOT NULL default 0, quantityreceived DECIMAL(19,5) NOT NULL default 0, purchaseordercost DECIMAL(28,8) NOT NULL default 0, receivedcost DECIMAL(28,8) NOT NULL default 0, receiveddate TIMESTAMPTZ, partrequestedbyid BIGINT REFERENCES auser, purchasetaxcodeid BIGINT REFERENCES ataxcode, vendorpartnumber TEXT, serials TEXT )");



            // Model names are not unique here, unlike most named tables. A unit model may name a
            // vendor, and both dates are optional.
            await ExecQueryAsync(@"CREATE TABLE aunitmodel (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, vendorid BIGINT NULL REFERENCES avendor(id), upc TEXT NULL, lifetimewarranty BOOL NOT NULL, introduceddate TIMESTAMPTZ NULL,  discontinued BOOL NOT NULL, discontinueddate TIMESTAMPTZ NULL, warrantylength INTEGER NULL, warrantyterms TEXT NULL )");


            // Units can nest and be replaced through references to their own table. UNIQUE(serial,
            // unitmodelid) treats NULLs as distinct, so two units with serial 100 and no model
            // both pass, while serial 100 twice under one model fails. The contract rule matches
            // acustomer's.
            await ExecQueryAsync(@"CREATE TABLE aunit (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY,  active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, serial TEXT NOT NULL, customerid BIGINT NOT NULL REFERENCES acustomer(id), parentunitid BIGINT NULL REFERENCES aunit(id),  unitmodelid BIGINT NULL REFERENCES aunitmodel(id), unithasownaddress BOOL, boughthere BOOL, purchasedfromvendorid BIGINT NULL REFERENCES avendor(id), receipt TEXT NULL, purchaseddate TIMESTAMPTZ NULL, description TEXT NULL, replacedbyunitid BIGINT NULL REFERENCES aunit(id), overridemodelwarranty BOOL, warrantylength INTEGER NULL, warrantyterms TEXT NULL, contractid BIGINT NULL REFERENCES acontract, contractexpires TIMESTAMPTZ NULL, metered BOOL, lifetimewarranty BOOL, text1 TEXT NULL, text2 TEXT NULL, text3 TEXT NULL, text4 TEXT NULL, address TEXT NULL, city TEXT NULL, region TEXT NULL, country TEXT NULL, latitude DECIMAL(9,6) NULL, longitude DECIMAL(9,6) NULL, CONSTRAINT unq_unitserialmodelid UNIQUE (serial, unitmodelid), CONSTRAINT chk_contract_valid CHECK((contractid IS NULL) OR (contractid IS NOT NULL AND contractexpires IS NOT NULL))  )");
            // NULLS LAST puts units with no parent, and no replacement in the next index, at the
            // end of the index order. serial gets a plain index for lookup, since it is unique
            // only together with the model.
            await ExecQueryAsync(@"CREATE INDEX idx_aunit_parentunitid ON aunit(parentunitid ASC NULLS LAST)");
            await ExecQueryAsync(@"CREATE INDEX idx_aunit_replacedbyunitid ON aunit(replacedbyunitid ASC NULLS LAST)");
            await ExecQueryAsync(@"CREATE INDEX idx_aunit_serial ON aunit(serial)");


            // Every sale rate column is required with no default, while the matching cost columns
            // default to 0. Block 3 drops defaultrate, and workorderitemloanid is added once
            // aworkorderitemloan exists.
            await ExecQueryAsync(@"CREATE TABLE aloanunit (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, serial TEXT, unitid BIGINT NULL REFERENCES aunit(id), defaultrate INTEGER NOT NULL, ratehourcost DECIMAL(28,8) NOT NULL DEFAULT 0, ratehalfdaycost DECIMAL(28,8) NOT NULL DEFAULT 0, ratedaycost DECIMAL(28,8) NOT NULL DEFAULT 0, rateweekcost DECIMAL(28,8) NOT NULL DEFAULT 0, ratemonthcost DECIMAL(28,8) NOT NULL DEFAULT 0, rateyearcost DECIMAL(28,8) NOT NULL DEFAULT 0, ratehour DECIMAL(28,8) NOT NULL, ratehalfday DECIMAL(28,8) NOT NULL, rateday DECIMAL(28,8) NOT NULL, rateweek DECIMAL(28,8) NOT NULL, ratemonth DECIMAL(28,8) NOT NULL, rateyear DECIMAL(28,8) NOT NULL )");


            // Task groups have unique names. Their items cascade with the group and take sequence
            // 0 when none is given, so items inserted without one all sort together.
            await ExecQueryAsync(@"CREATE TABLE ataskgroup (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT)");
            await ExecQueryAsync(@"CREATE TABLE ataskgroupitem (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, taskgroupid BIGINT NOT NULL REFERENCES ataskgroup ON DELETE CASCADE, sequence INTEGER DEFAULT 0, task TEXT)");

            // Colors are up to 12 characters and default to '#000000'. selectroles and removeroles
            // are required integers. completed is read by viewunfulfilledpartrequestlist, which
            // keeps requests whose work order has no status or a status not marked completed.
            await ExecQueryAsync(@"CREATE TABLE aworkorderstatus (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, color VARCHAR(12) NOT NULL default '#000000', selectroles INTEGER NOT NULL, removeroles INTEGER NOT NULL, completed BOOL NOT NULL, locked BOOL NOT NULL)");
            // Item statuses and priorities have only name, active, color and, for statuses, notes;
            // nothing here ties them to roles or completion.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitemstatus (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, color VARCHAR(12) NOT NULL default '#000000')");
            await ExecQueryAsync(@"CREATE TABLE aworkorderitempriority (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, color VARCHAR(12) NOT NULL default '#000000')");



            // contractid has no foreign key, so the database does not check it against acontract.
            // fromquoteid and frompmid are added by ALTER after aquote and apm exist.
            // viewworkorder selects aworkorder.*, and block 15 deals with the way that * is
            // handled.
            await ExecQueryAsync(@"CREATE TABLE aworkorder (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, serial BIGINT GENERATED BY DEFAULT AS IDENTITY NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, customerid BIGINT NOT NULL REFERENCES acustomer (id), projectid BIGINT REFERENCES aproject, laststatusid BIGINT REFERENCES aworkorderstatus(id), contractid BIGINT NULL, internalreferencenumber text, customerreferencenumber text, customercontactname text, createddate TIMESTAMPTZ NOT NULL, servicedate TIMESTAMPTZ, completebydate TIMESTAMPTZ, invoicenumber TEXT, customersignature TEXT, customersignaturename TEXT, customersignaturecaptured TIMESTAMPTZ, techsignature TEXT, techsignaturename TEXT, techsignaturecaptured TIMESTAMPTZ, durationtocompleted INTERVAL NOT NULL, onsite BOOL NOT NULL, postaddress TEXT, postcity TEXT, postregion TEXT, postcountry TEXT, postcode TEXT, address TEXT, city TEXT, region TEXT, country TEXT, latitude DECIMAL(9,6), longitude DECIMAL(9,6) )");
            // Supports listing the work orders of one customer; aworkorderstate, created next,
            // records each status change with its user and time.
            await ExecQueryAsync(@"CREATE INDEX idx_aworkorder_customerid ON aworkorder (customerid)");

            //Keep a record of all status states over time
            await ExecQueryAsync(@"CREATE TABLE aworkorderstate (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderid BIGINT NOT NULL REFERENCES aworkorder (id), workorderstatusid BIGINT NOT NULL REFERENCES aworkorderstatus (id), created TIMESTAMPTZ NOT NULL, userid  BIGINT NOT NULL REFERENCES auser (id))");

            //NOTE: host units are dropped from GarroNex 7
            //Each WorkorderItem contains a single request, description or note, etc. of work to be performed, including travel, expenses, etc.
            //NOTE: all these array concat caches (host, connectedunits etc) are removed from GarroNex 7
            await ExecQueryAsync(@"CREATE TABLE aworkorderitem (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderid BIGINT NOT NULL REFERENCES aworkorder (id), notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, technotes TEXT,  workorderitemstatusid BIGINT REFERENCES aworkorderitemstatus (id),  workorderitempriorityid BIGINT REFERENCES aworkorderitempriority (id), requestdate TIMESTAMPTZ, warrantyservice BOOL NOT NULL, sequence INTEGER)");
            // Every work order item detail table references aworkorderitem with no cascade, so an
            // item cannot be deleted while any of its child rows remain. Money columns default to
            // 0, except the nullable price overrides in the other tables.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitemexpense (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), description TEXT, name TEXT, totalcost DECIMAL(28,8) NOT NULL default 0, chargeamount DECIMAL(28,8) NOT NULL default 0, taxpaid DECIMAL(28,8) NOT NULL default 0, chargetaxcodeid BIGINT REFERENCES ataxcode, reimburseuser BOOL NOT NULL, userid BIGINT REFERENCES auser, chargetocustomer BOOL NOT NULL )");
            // Labor quantities are DECIMAL(19,5), so five decimal places. priceoverride has no
            // default and stays NULL unless it is set.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitemlabor (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), userid BIGINT REFERENCES auser, servicestartdate TIMESTAMPTZ, servicestopdate TIMESTAMPTZ, servicerateid BIGINT REFERENCES aservicerate, servicedetails text,  serviceratequantity DECIMAL(19,5) NOT NULL default 0, nochargequantity DECIMAL(19,5) NOT NULL default 0, taxcodesaleid BIGINT REFERENCES ataxcode, priceoverride DECIMAL(28,8) )");
            // loanunitid is required, so a loan line must name a loan unit; rate is a required
            // integer with no default.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitemloan (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), notes TEXT, outdate TIMESTAMPTZ, duedate TIMESTAMPTZ, returndate TIMESTAMPTZ,cost DECIMAL(28,8) NOT NULL default 0, listprice DECIMAL(28,8) NOT NULL default 0, priceoverride DECIMAL(28,8), taxcodeid BIGINT REFERENCES ataxcode, loanunitid BIGINT NOT NULL REFERENCES aloanunit, quantity DECIMAL(19,5) NOT NULL default 0, rate INTEGER NOT NULL)");
            // Adds the back link from a loan unit to a loan line, possible only now that
            // aworkorderitemloan exists. It is nullable and has no ON DELETE rule, so a loan line
            // still named here cannot be deleted.
            await ExecQueryAsync(@"ALTER TABLE aloanunit ADD column workorderitemloanid BIGINT NULL REFERENCES aworkorderitemloan");
            // Part lines need a part and a warehouse, and both quantity and suggestedquantity
            // default to 0. The quote and PM part tables below have no suggestedquantity column.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitempart (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), description TEXT, serials TEXT, partid BIGINT NOT NULL REFERENCES apart, partwarehouseid BIGINT NOT NULL REFERENCES apartwarehouse, quantity DECIMAL(19,5) NOT NULL default 0, suggestedquantity DECIMAL(19,5) NOT NULL default 0, cost DECIMAL(28,8) NOT NULL default 0, listprice DECIMAL(28,8) NOT NULL default 0, taxpartsaleid BIGINT REFERENCES ataxcode, priceoverride DECIMAL(28,8) )");
            // purchaseorderitemid becomes NULL when its purchase order item is deleted. That puts
            // the request back into viewunfulfilledpartrequestlist, which keeps rows whose
            // purchaseorderitemid is NULL. received defaults to 0.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitempartrequest (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), partid BIGINT NOT NULL REFERENCES apart, partwarehouseid BIGINT NOT NULL REFERENCES apartwarehouse, quantity DECIMAL(19,5) NOT NULL default 0, received DECIMAL(19,5) NOT NULL default 0, requestdate TIMESTAMPTZ NOT NULL, requestedbyuserid BIGINT NULL REFERENCES auser, purchaseorderitemid BIGINT NULL REFERENCES apurchaseorderitem ON DELETE SET NULL)");


            //NOTE: The estimate [04-2015] field was removed for now, if needed this can be brought back in as a simple quantity estimate
            await ExecQueryAsync(@"CREATE TABLE aworkorderitemscheduleduser (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), userid BIGINT REFERENCES auser, startdate TIMESTAMPTZ, stopdate TIMESTAMPTZ, servicerateid BIGINT REFERENCES aservicerate,  estimatedquantity DECIMAL(19,5) NOT NULL default 0)");
            // Scheduled-user rows get separate indexes on user, start and stop, so schedule
            // queries can filter on any one of them. VIEWSCHEDULEWORKORDER, created at the end of
            // this block, reads these rows.
            await ExecQueryAsync(@"CREATE INDEX idx_aworkorderitemscheduleduser_userid ON aworkorderitemscheduleduser (userid)");
            await ExecQueryAsync(@"CREATE INDEX idx_aworkorderitemscheduleduser_startdate ON aworkorderitemscheduleduser (startdate)");
            await ExecQueryAsync(@"CREATE INDEX idx_aworkorderitemscheduleduser_stopdate ON aworkorderitemscheduleduser (stopdate)");
            // Tasks default to status 1 and sequence 0; completedbyuserid and completeddate stay
            // NULL until set.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitemtask (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), sequence INTEGER NOT NULL DEFAULT 0, task text NOT NULL, status INTEGER NOT NULL DEFAULT 1, completedbyuserid BIGINT REFERENCES auser, completeddate TIMESTAMPTZ)");
            // Travel lines have the labor columns plus distance, which defaults to 0; travelrateid
            // references atravelrate rather than aservicerate.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitemtravel (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), userid BIGINT REFERENCES auser, travelstartdate TIMESTAMPTZ, travelstopdate TIMESTAMPTZ, travelrateid BIGINT REFERENCES atravelrate, traveldetails text,  travelratequantity DECIMAL(19,5) NOT NULL default 0, nochargequantity DECIMAL(19,5) NOT NULL default 0, taxcodesaleid BIGINT REFERENCES ataxcode, distance DECIMAL(19,5) NOT NULL default 0, priceoverride DECIMAL(28,8) )");
            // Unit lines require a unit. aunitmeterreading later references this table with ON
            // DELETE SET NULL, so deleting a unit line keeps the reading and clears its link.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitemunit (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, unitid BIGINT NOT NULL REFERENCES aunit)");

            await ExecQueryAsync("CREATE INDEX idx_aworkorderitemunit_unitidid ON aworkorderitemunit (unitid)");
            // Outside service lines require a unit and may name two vendors; the four money
            // columns default to 0. The purchase order ALTER that follows references
            // aworkorderitempartrequest, so it has to come after that table. The on-order views
            // then sum, per part and warehouse, quantityordered minus quantityreceived where that
            // is positive. Ordered 10 and received 4 adds 6, counted as committed or uncommitted
            // depending on whether the item links a part request.
            await ExecQueryAsync(@"CREATE TABLE aworkorderitemoutsideservice (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, workorderitemid BIGINT NOT NULL REFERENCES aworkorderitem (id), notes TEXT, unitid BIGINT NOT NULL REFERENCES aunit, vendorsenttoid BIGINT REFERENCES avendor, vendorsentviaid BIGINT REFERENCES avendor, rmanumber text, trackingnumber text, taxcodeid BIGINT REFERENCES ataxcode, repaircost DECIMAL(28,8) NOT NULL default 0, repairprice DECIMAL(28,8) NOT NULL default 0, shippingcost DECIMAL(28,8) NOT NULL default 0, shippingprice DECIMAL(28,8) NOT NULL default 0, SentDate TIMESTAMPTZ, etadate TIMESTAMPTZ, returndate TIMESTAMPTZ)");

            //Alter the purchase order to allow it reference a workorderpartrequest for easy committal of parts to a workorder and setting that requested item to received
            await ExecQueryAsync(@"ALTER TABLE apurchaseorderitem ADD column workorderitempartrequestid BIGINT REFERENCES aworkorderitempartrequest ON DELETE SET NULL");


            //VIEW: vpartsonordercommitted
            await ExecQueryAsync(@"CREATE VIEW vpartsonordercommitted AS SELECT partid, partwarehouseid, SUM((COALESCE(apurchaseorderitem.quantityordered,0)-COALESCE(apurchaseorderitem.quantityreceived,0))) AS quantityonordercommitted FROM apurchaseorderitem WHERE workorderitempartrequestid IS NOT NULL AND (COALESCE(apurchaseorderitem.quantityordered,0)-COALESCE(apurchaseorderitem.quantityreceived,0)) > 0 GROUP BY partid, partwarehouseid");


            //VIEW: vpartsonorderuncommitted
            await ExecQueryAsync(@"CREATE VIEW vpartsonorderuncommitted AS SELECT partid, partwarehouseid, SUM((COALESCE(apurchaseorderitem.quantityordered,0)-COALESCE(apurchaseorderitem.quantityreceived,0))) AS quantityonorder FROM apurchaseorderitem WHERE workorderitempartrequestid IS NULL AND (COALESCE(apurchaseorderitem.quantityordered,0)-COALESCE(apurchaseorderitem.quantityreceived,0)) > 0 GROUP BY partid, partwarehouseid");

            //VIEW: vpartsonorder
            await ExecQueryAsync(@"CREATE VIEW vpartsonorder AS SELECT partid, partwarehouseid, SUM((COALESCE(apurchaseorderitem.quantityordered,0)-COALESCE(apurchaseorderitem.quantityreceived,0))) AS quantityonorder FROM apurchaseorderitem WHERE (COALESCE(apurchaseorderitem.quantityordered,0)-COALESCE(apurchaseorderitem.quantityreceived,0)) > 0 GROUP BY partid, partwarehouseid");

            //VIEW: viewrestockrequired
            await ExecQueryAsync(@"CREATE VIEW viewrestockrequired AS SELECT apart.id AS partid, apartwarehouse.id AS partwarehouseid, apart.name as partname, apart.description as partdescription, apartwarehouse.name AS displaywarehouse, amanufacturer.id AS manufacturerid, amanufacturer.name AS displaymanufacturer, awholesaler.id AS wholesalerid, awholesaler.name AS displaywholesaler,	aalternativewholesaler.id AS alternativewholesalerid, aalternativewholesaler.name AS displayalternativewholesaler,apartstocklevel.minimumquantity, vpartinventorynow.balance, COALESCE(vpartsonorderuncommitted.quantityonorder,0) AS onorderquantity, apartstocklevel.minimumquantity - (COALESCE(vpartinventorynow.balance, 0) + COALESCE(vpartsonorderuncommitted.quantityonorder, 0)) AS requiredquantity FROM vpartinventorynow LEFT JOIN apart ON vpartinventorynow.partid=apart.id LEFT JOIN apartwarehouse ON vpartinventorynow.partwarehouseid = apartwarehouse.id LEFT JOIN avendor AS amanufacturer ON (apart.manufacturerid = amanufacturer.id) left join avendor AS awholesaler ON (apart.wholesalerid = awholesaler.id)LEFT JOIN avendor AS aalternativewholesaler ON (apart.alternativewholesalerid = aalternativewholesaler.id)LEFT JOIN apartstocklevel ON vpartinventorynow.partid=apartstocklevel.partid AND vpartinventorynow.partwarehouseid=apartstocklevel.partwarehouseid LEFT JOIN vpartsonorderuncommitted ON vpartinventorynow.partid=vpartsonorderuncommitted.partid AND vpartinventorynow.partwarehouseid=vpartsonorderuncommitted.partwarehouseid WHERE apartstocklevel.minimumquantity IS NOT NULL AND (apartstocklevel.minimumquantity - (COALESCE(vpartinventorynow.balance, 0) + COALESCE(vpartsonorderuncommitted.quantityonorder, 0))) >0 ORDER BY requiredquantity DESC");


            //VIEW: viewpartinventorylist
            await ExecQueryAsync(@"CREATE VIEW viewpartinventorylist AS select apart.id as partid, apart.name as partname, apart.description as partdescription, apart.active as partactive, apart.cost as partcost, apart.retail as partretail,apart.tags as parttags, apartwarehouse.id as partwarehouseid, apartwarehouse.name as partwarehousename, awholesaler.name as wholesalername, awholesaler.id as wholesalerid, aaltwholesaler.id as altwholesalerid, aaltwholesaler.name as altwholesalername, vpartinventorynow.balance as onhandqty,COALESCE(vpartsonorder.quantityonorder,0) as onorderqty, COALESCE(vpartsonordercommitted.quantityonordercommitted,0) as onordercommittedqty,COALESCE(apartstocklevel.minimumquantity,0) as restockminqty, GREATEST( COALESCE(apartstocklevel.minimumquantity, 0) - (COALESCE(vpartinventorynow.balance, 0) + COALESCE(vpartsonorder.quantityonorder, 0) - COALESCE(vpartsonordercommitted.quantityonordercommitted, 0)) ,0) AS reorderqty,vpartinventorynow.id as partinventoryid, vpartinventorynow.description as partinventorydescription FROM vpartinventorynow LEFT JOIN vpartsonordercommitted ON vpartinventorynow.partid = vpartsonordercommitted.partid AND vpartinventorynow.partwarehouseid = vpartsonordercommitted.partwarehouseid LEFT JOIN vpartsonorder ON vpartinventorynow.partid = vpartsonorder.partid AND vpartinventorynow.partwarehouseid = vpartsonorder.partwarehouseid LEFT JOIN apart ON (vpartinventorynow.partid = apart.id) LEFT JOIN apartwarehouse ON (vpartinventorynow.partwarehouseid = apartwarehouse.id) left join avendor AS awholesaler on (apart.wholesalerid = awholesaler.id) left join avendor AS aaltwholesaler on (apart.alternativewholesalerid = aaltwholesaler.id) left join apartstocklevel on (apartstocklevel.partid = apart.id AND apartstocklevel.partwarehouseid = vpartinventorynow.partwarehouseid);");


            //VIEW: viewunfulfilledpartrequestlist
            await ExecQueryAsync(@"CREATE VIEW viewunfulfilledpartrequestlist AS SELECT AWORKORDERITEMPARTREQUEST.ID AS REQUESTID, PARTID, PARTWAREHOUSEID, QUANTITY, AWORKORDER.SERIAL, APART.DESCRIPTION AS PARTDESCRIPTION, APART.NAME AS PARTNAME, APARTWAREHOUSE.NAME AS PARTWAREHOUSENAME, AWHOLESALER.NAME AS WHOLESALERNAME, AWORKORDERITEMPARTREQUEST.REQUESTEDBYUSERID AS REQUESTEDBYUSERID, AUSER.NAME AS REQUESTEDBYUSERNAME, AWHOLESALER.ID AS WHOLESALERID, AALTWHOLESALER.ID AS ALTWHOLESALERID, AALTWHOLESALER.NAME AS ALTWHOLESALERNAME FROM AWORKORDERITEMPARTREQUEST LEFT JOIN AWORKORDERITEM ON AWORKORDERITEM.ID = AWORKORDERITEMPARTREQUEST.WORKORDERITEMID LEFT JOIN AWORKORDER ON AWORKORDERITEM.WORKORDERID = AWORKORDER.ID LEFT JOIN AWORKORDERSTATUS ON AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID LEFT JOIN APART ON AWORKORDERITEMPARTREQUEST.PARTID = APART.ID LEFT JOIN AUSER ON AWORKORDERITEMPARTREQUEST.REQUESTEDBYUSERID = AUSER.ID LEFT JOIN APARTWAREHOUSE ON AWORKORDERITEMPARTREQUEST.PARTWAREHOUSEID = APARTWAREHOUSE.ID LEFT JOIN AVENDOR AS AWHOLESALER ON (APART.WHOLESALERID = AWHOLESALER.ID) LEFT JOIN AVENDOR AS AALTWHOLESALER ON (APART.ALTERNATIVEWHOLESALERID = AALTWHOLESALER.ID) WHERE AWORKORDERITEMPARTREQUEST.PURCHASEORDERITEMID IS NULL AND (AWORKORDER.LASTSTATUSID IS NULL OR AWORKORDERSTATUS.COMPLETED = FALSE) ORDER BY AWORKORDERITEMPARTREQUEST.ID;");


            // viewunfulfilledpartrequestlist keeps only requests with no purchase order item and a
            // work order that has no status or an open one. This view lists every request and
            // joins purchase order, vendor, customer and status details through LEFT JOINs, which
            // leave those columns NULL where no link exists.
            await ExecQueryAsync(@"CREATE VIEW VIEWPARTINVENTORYREQUESTLIST AS SELECT AWORKORDERITEMPARTREQUEST.ID AS REQUESTID, APART.ID AS PARTID,	APARTWAREHOUSE.ID AS PARTWAREHOUSEID, QUANTITY, APART.DESCRIPTION AS PARTDESCRIPTION, APART.NAME AS PARTNAME, APARTWAREHOUSE.NAME AS PARTWAREHOUSENAME, AWHOLESALER.NAME AS WHOLESALERNAME, AWORKORDER.SERIAL AS WOSERIAL, AWORKORDERITEMPARTREQUEST.REQUESTDATE, AWORKORDERITEMPARTREQUEST.REQUESTEDBYUSERID AS REQUESTEDBYUSERID, AUSER.NAME AS REQUESTEDBYUSERNAME, AWHOLESALER.ID AS WHOLESALERID, AALTWHOLESALER.ID AS ALTWHOLESALERID, AALTWHOLESALER.NAME AS ALTWHOLESALERNAME, APARTMANU.NAME AS MANUFACTURERNAME, APARTMANU.ID AS MANUFACTURERID, APART.UPC AS PARTUPC, APURCHASEORDER.ID AS PURCHASEORDERID, APURCHASEORDER.SERIAL AS PURCHASEORDERSERIAL, APURCHASEORDER.EXPECTEDRECEIVEDATE AS EXPECTEDRECEIVEDATE, APURCHASEORDER.ORDEREDDATE AS ORDEREDDATE, AWORKORDERITEMPARTREQUEST.RECEIVED AS PARTREQUESTRECEIVED, APOVENDOR.NAME AS PURCHASEORDERVENDOR, APART.MANUFACTURERNUMBER, ACUSTOMER.NAME AS CUSTOMERNAME, ACUSTOMER.ID AS CUSTOMERID, AWORKORDER.LASTSTATUSID AS WOSTATUSID, AWORKORDERSTATUS.COLOR AS STATUSCOLOR, AWORKORDERSTATUS.NAME AS STATUSNAME FROM AWORKORDERITEMPARTREQUEST LEFT JOIN AWORKORDERITEM ON AWORKORDERITEM.ID = AWORKORDERITEMPARTREQUEST.WORKORDERITEMID LEFT JOIN AWORKORDER ON AWORKORDERITEM.WORKORDERID = AWORKORDER.ID LEFT JOIN ACUSTOMER ON AWORKORDER.CUSTOMERID=ACUSTOMER.ID LEFT JOIN APURCHASEORDERITEM ON AWORKORDERITEMPARTREQUEST.PURCHASEORDERITEMID=APURCHASEORDERITEM.ID LEFT JOIN APURCHASEORDER ON APURCHASEORDERITEM.PURCHASEORDERID=APURCHASEORDER.ID LEFT JOIN AWORKORDERSTATUS ON AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID LEFT JOIN APART ON AWORKORDERITEMPARTREQUEST.PARTID = APART.ID LEFT JOIN AUSER ON AWORKORDERITEMPARTREQUEST.REQUESTEDBYUSERID = AUSER.ID LEFT JOIN APARTWAREHOUSE ON AWORKORDERITEMPARTREQUEST.PARTWAREHOUSEID = APARTWAREHOUSE.ID LEFT JOIN AVENDOR AS AWHOLESALER ON APART.WHOLESALERID = AWHOLESALER.ID LEFT JOIN AVENDOR AS AALTWHOLESALER ON APART.ALTERNATIVEWHOLESALERID = AALTWHOLESALER.ID LEFT JOIN AVENDOR AS APOVENDOR ON APURCHASEORDER.VENDORID = APOVENDOR.ID LEFT JOIN AVENDOR AS APARTMANU ON APART.MANUFACTURERID = APARTMANU.ID;");


            //QUOTES 
            await ExecQueryAsync(@"CREATE TABLE aquotestatus (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, notes TEXT, color VARCHAR(12) NOT NULL default '#000000', selectroles INTEGER NOT NULL, removeroles INTEGER NOT NULL, completed BOOL NOT NULL, locked BOOL NOT NULL)");


            // Quotes follow the work order header without its signature, duration and invoice
            // columns, and add preparedbyid plus request, validity, submission and approval
            // timestamps. laststatusid references aquotestatus, and contractid again has no
            // foreign key.
            await ExecQueryAsync(@"CREATE TABLE aquote (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, serial BIGINT GENERATED BY DEFAULT AS IDENTITY NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, customerid BIGINT NOT NULL REFERENCES acustomer (id), projectid BIGINT REFERENCES aproject, laststatusid BIGINT REFERENCES aquotestatus(id), contractid BIGINT NULL, internalreferencenumber text, customerreferencenumber text, customercontactname text, createddate TIMESTAMPTZ NOT NULL, preparedbyid BIGINT REFERENCES auser(id), introduction TEXT, requested TIMESTAMPTZ, validuntil TIMESTAMPTZ, submitted TIMESTAMPTZ, approved TIMESTAMPTZ,  onsite BOOL NOT NULL, postaddress TEXT, postcity TEXT, postregion TEXT, postcountry TEXT, postcode TEXT, address TEXT, city TEXT, region TEXT, country TEXT, latitude DECIMAL(9,6), longitude DECIMAL(9,6) )");

            //Keep a record of all status states over time
            await ExecQueryAsync(@"CREATE TABLE aquotestate (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteid BIGINT NOT NULL REFERENCES aquote (id), quotestatusid BIGINT NOT NULL REFERENCES aquotestatus (id), created TIMESTAMPTZ NOT NULL, userid  BIGINT NOT NULL REFERENCES auser (id))");


            //NOTE: host units are dropped from GarroNex 7
            //Each quote item contains a single request, description or note, etc. of work to be performed, including travel, expenses, etc.
            await ExecQueryAsync(@"CREATE TABLE aquoteitem (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteid BIGINT NOT NULL REFERENCES aquote (id), notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, technotes TEXT,  workorderitemstatusid BIGINT REFERENCES aworkorderitemstatus (id),  workorderitempriorityid BIGINT REFERENCES aworkorderitempriority (id), requestdate TIMESTAMPTZ, warrantyservice BOOL NOT NULL, sequence INTEGER)");
            // Quote detail tables mirror the work order ones but key on quoteitemid, with no
            // cascade from aquoteitem. A quote item therefore cannot be deleted while its expense,
            // labor, loan, part, schedule, task, travel, unit or outside service rows remain.
            await ExecQueryAsync(@"CREATE TABLE aquoteitemexpense (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteitemid BIGINT NOT NULL REFERENCES aquoteitem (id), description TEXT, name TEXT, totalcost DECIMAL(28,8) NOT NULL default 0, chargeamount DECIMAL(28,8) NOT NULL default 0, taxpaid DECIMAL(28,8) NOT NULL default 0, chargetaxcodeid BIGINT REFERENCES ataxcode, reimburseuser BOOL NOT NULL, userid BIGINT REFERENCES auser, chargetocustomer BOOL NOT NULL )");
            await ExecQueryAsync(@"CREATE TABLE aquoteitemlabor (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteitemid BIGINT NOT NULL REFERENCES aquoteitem (id), userid BIGINT REFERENCES auser, servicestartdate TIMESTAMPTZ, servicestopdate TIMESTAMPTZ, servicerateid BIGINT REFERENCES aservicerate, servicedetails text,  serviceratequantity DECIMAL(19,5) NOT NULL default 0, nochargequantity DECIMAL(19,5) NOT NULL default 0, taxcodesaleid BIGINT REFERENCES ataxcode, priceoverride DECIMAL(28,8) )");
            // Quote loan lines require a loan unit just as work order loans do, but no column
            // added here points from aloanunit back to them.
            await ExecQueryAsync(@"CREATE TABLE aquoteitemloan (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteitemid BIGINT NOT NULL REFERENCES aquoteitem (id), notes TEXT, outdate TIMESTAMPTZ, duedate TIMESTAMPTZ, returndate TIMESTAMPTZ,cost DECIMAL(28,8) NOT NULL default 0, listprice DECIMAL(28,8) NOT NULL default 0, priceoverride DECIMAL(28,8), taxcodeid BIGINT REFERENCES ataxcode, loanunitid BIGINT NOT NULL REFERENCES aloanunit, quantity DECIMAL(19,5) NOT NULL default 0, rate INTEGER NOT NULL)");
            await ExecQueryAsync(@"CREATE TABLE aquoteitempart (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteitemid BIGINT NOT NULL REFERENCES aquoteitem (id), description TEXT, serials TEXT, partid BIGINT NOT NULL REFERENCES apart, partwarehouseid BIGINT NOT NULL REFERENCES apartwarehouse, quantity DECIMAL(19,5) NOT NULL default 0, cost DECIMAL(28,8) NOT NULL default 0, listprice DECIMAL(28,8) NOT NULL default 0, taxpartsaleid BIGINT REFERENCES ataxcode, priceoverride DECIMAL(28,8) )");
            //NOTE: The estimate [04-2015] field was removed for now, if needed this can be brought back in as a simple quantity estimate
            await ExecQueryAsync(@"CREATE TABLE aquoteitemscheduleduser (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteitemid BIGINT NOT NULL REFERENCES aquoteitem (id), userid BIGINT REFERENCES auser, startdate TIMESTAMPTZ, stopdate TIMESTAMPTZ, servicerateid BIGINT REFERENCES aservicerate,  estimatedquantity DECIMAL(19,5) NOT NULL default 0)");
            await ExecQueryAsync(@"CREATE TABLE aquoteitemtask (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteitemid BIGINT NOT NULL REFERENCES aquoteitem (id), sequence INTEGER NOT NULL DEFAULT 0, task text NOT NULL, status INTEGER NOT NULL DEFAULT 1, completedbyuserid BIGINT REFERENCES auser, completeddate TIMESTAMPTZ)");
            await ExecQueryAsync(@"CREATE TABLE aquoteitemtravel (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteitemid BIGINT NOT NULL REFERENCES aquoteitem (id), userid BIGINT REFERENCES auser, travelstartdate TIMESTAMPTZ, travelstopdate TIMESTAMPTZ, travelrateid BIGINT REFERENCES atravelrate, traveldetails text,  travelratequantity DECIMAL(19,5) NOT NULL default 0, nochargequantity DECIMAL(19,5) NOT NULL default 0, taxcodesaleid BIGINT REFERENCES ataxcode, distance DECIMAL(19,5) NOT NULL default 0, priceoverride DECIMAL(28,8) )");
            // Quote unit lines require a unit; the meter reading table references only work order
            // unit lines, not these.
            await ExecQueryAsync(@"CREATE TABLE aquoteitemunit (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteitemid BIGINT NOT NULL REFERENCES aquoteitem (id), notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, unitid BIGINT NOT NULL REFERENCES aunit)");

            // Quote outside service lines require a unit and default their four money columns to
            // 0, the same as the work order table.
            await ExecQueryAsync(@"CREATE TABLE aquoteitemoutsideservice (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, quoteitemid BIGINT NOT NULL REFERENCES aquoteitem (id), notes TEXT, unitid BIGINT NOT NULL REFERENCES aunit, vendorsenttoid BIGINT REFERENCES avendor, vendorsentviaid BIGINT REFERENCES avendor, rmanumber text, trackingnumber text, taxcodeid BIGINT REFERENCES ataxcode, repaircost DECIMAL(28,8) NOT NULL default 0, repairprice DECIMAL(28,8) NOT NULL default 0, shippingcost DECIMAL(28,8) NOT NULL default 0, shippingprice DECIMAL(28,8) NOT NULL default 0, SentDate TIMESTAMPTZ, etadate TIMESTAMPTZ, returndate TIMESTAMPTZ)");

            //PM's
            await ExecQueryAsync(@"CREATE TABLE apm (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, serial BIGINT GENERATED BY DEFAULT AS IDENTITY NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, customerid BIGINT NOT NULL REFERENCES acustomer (id), projectid BIGINT REFERENCES aproject, contractid BIGINT NULL, internalreferencenumber text, customerreferencenumber text, customercontactname text, createddate TIMESTAMPTZ NOT NULL, onsite BOOL NOT NULL, stopgeneratingdate TIMESTAMPTZ, nextservicedate TIMESTAMPTZ NOT NULL, generatedate TIMESTAMPTZ NOT NULL, excludedaysofweek INTEGER NOT NULL,active BOOL NOT NULL, repeatunit INTEGER NOT NULL, generatebeforeunit INTEGER NOT NULL, repeatinterval INTEGER NOT NULL, generatebeforeinterval INTEGER NOT NULL, copywiki BOOL NOT NULL, copyattachments BOOL NOT NULL, postaddress TEXT, postcity TEXT, postregion TEXT, postcountry TEXT, postcode TEXT, address TEXT, city TEXT, region TEXT, country TEXT, latitude DECIMAL(9,6), longitude DECIMAL(9,6) )");

            //NOTE: host units are dropped from GarroNex 7
            //Each PM item may contain a single request, description or note, etc. of work to be performed, including travel, expenses, etc.
            await ExecQueryAsync(@"CREATE TABLE apmitem (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmid BIGINT NOT NULL REFERENCES apm (id), notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, technotes TEXT,  workorderitemstatusid BIGINT REFERENCES aworkorderitemstatus (id),  workorderitempriorityid BIGINT REFERENCES aworkorderitempriority (id), requestdate TIMESTAMPTZ, warrantyservice BOOL NOT NULL, sequence INTEGER)");
            // PM detail tables repeat the pattern under pmitemid. apm above adds the generation
            // schedule: nextservicedate, generatedate, excludedaysofweek, and repeat and
            // generate-before units and intervals, all required.
            await ExecQueryAsync(@"CREATE TABLE apmitemexpense (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmitemid BIGINT NOT NULL REFERENCES apmitem (id), description TEXT, name TEXT, totalcost DECIMAL(28,8) NOT NULL default 0, chargeamount DECIMAL(28,8) NOT NULL default 0, taxpaid DECIMAL(28,8) NOT NULL default 0, chargetaxcodeid BIGINT REFERENCES ataxcode, reimburseuser BOOL NOT NULL, userid BIGINT REFERENCES auser, chargetocustomer BOOL NOT NULL )");
            await ExecQueryAsync(@"CREATE TABLE apmitemlabor (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmitemid BIGINT NOT NULL REFERENCES apmitem (id), userid BIGINT REFERENCES auser, servicestartdate TIMESTAMPTZ, servicestopdate TIMESTAMPTZ, servicerateid BIGINT REFERENCES aservicerate, servicedetails text,  serviceratequantity DECIMAL(19,5) NOT NULL default 0, nochargequantity DECIMAL(19,5) NOT NULL default 0, taxcodesaleid BIGINT REFERENCES ataxcode, priceoverride DECIMAL(28,8) )");
            await ExecQueryAsync(@"CREATE TABLE apmitemloan (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmitemid BIGINT NOT NULL REFERENCES apmitem (id), notes TEXT, outdate TIMESTAMPTZ, duedate TIMESTAMPTZ, returndate TIMESTAMPTZ,cost DECIMAL(28,8) NOT NULL default 0, listprice DECIMAL(28,8) NOT NULL default 0, priceoverride DECIMAL(28,8), taxcodeid BIGINT REFERENCES ataxcode, loanunitid BIGINT NOT NULL REFERENCES aloanunit, quantity DECIMAL(19,5) NOT NULL default 0, rate INTEGER NOT NULL)");
            await ExecQueryAsync(@"CREATE TABLE apmitempart (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmitemid BIGINT NOT NULL REFERENCES apmitem (id), description TEXT, serials TEXT, partid BIGINT NOT NULL REFERENCES apart, partwarehouseid BIGINT NOT NULL REFERENCES apartwarehouse, quantity DECIMAL(19,5) NOT NULL default 0, cost DECIMAL(28,8) NOT NULL default 0, listprice DECIMAL(28,8) NOT NULL default 0, taxpartsaleid BIGINT REFERENCES ataxcode, priceoverride DECIMAL(28,8) )");

            //NOTE: The estimate [04-2015] field was removed for now, if needed this can be brought back in as a simple quantity estimate
            await ExecQueryAsync(@"CREATE TABLE apmitemscheduleduser (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmitemid BIGINT NOT NULL REFERENCES apmitem (id), userid BIGINT REFERENCES auser, startdate TIMESTAMPTZ, stopdate TIMESTAMPTZ, servicerateid BIGINT REFERENCES aservicerate,  estimatedquantity DECIMAL(19,5) NOT NULL default 0)");
            await ExecQueryAsync(@"CREATE TABLE apmitemtask (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmitemid BIGINT NOT NULL REFERENCES apmitem (id), sequence INTEGER NOT NULL DEFAULT 0, task text NOT NULL, status INTEGER NOT NULL DEFAULT 1, completedbyuserid BIGINT REFERENCES auser, completeddate TIMESTAMPTZ)");
            await ExecQueryAsync(@"CREATE TABLE apmitemtravel (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmitemid BIGINT NOT NULL REFERENCES apmitem (id), userid BIGINT REFERENCES auser, travelstartdate TIMESTAMPTZ, travelstopdate TIMESTAMPTZ, travelrateid BIGINT REFERENCES atravelrate, traveldetails text,  travelratequantity DECIMAL(19,5) NOT NULL default 0, nochargequantity DECIMAL(19,5) NOT NULL default 0, taxcodesaleid BIGINT REFERENCES ataxcode, distance DECIMAL(19,5) NOT NULL default 0, priceoverride DECIMAL(28,8) )");
            // PM unit lines require a unit, as on work orders and quotes.
            await ExecQueryAsync(@"CREATE TABLE apmitemunit (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmitemid BIGINT NOT NULL REFERENCES apmitem (id), notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, unitid BIGINT NOT NULL REFERENCES aunit)");

            await ExecQueryAsync(@"CREATE TABLE apmitemoutsideservice (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, pmitemid BIGINT NOT NULL REFERENCES apmitem (id), notes TEXT, unitid BIGINT NOT NULL REFERENCES aunit, vendorsenttoid BIGINT REFERENCES avendor, vendorsentviaid BIGINT REFERENCES avendor, rmanumber text, trackingnumber text, taxcodeid BIGINT REFERENCES ataxcode, repaircost DECIMAL(28,8) NOT NULL default 0, repairprice DECIMAL(28,8) NOT NULL default 0, shippingcost DECIMAL(28,8) NOT NULL default 0, shippingprice DECIMAL(28,8) NOT NULL default 0, SentDate TIMESTAMPTZ, etadate TIMESTAMPTZ, returndate TIMESTAMPTZ)");

            //CSR
            await ExecQueryAsync(@"CREATE TABLE acustomerservicerequest (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL, notes TEXT, wiki TEXT, customfields TEXT, tags VARCHAR(255) ARRAY, daterequested TIMESTAMPTZ NOT NULL, customerid BIGINT NOT NULL REFERENCES acustomer(id), unitid BIGINT REFERENCES aunit(id), workorderitemid BIGINT REFERENCES aworkorderitem(id), requestedbyuserid BIGINT NOT NULL REFERENCES auser(id), customerreferencenumber TEXT, status INTEGER NOT NULL, priority INTEGER NOT NULL )");


            // Records the quote or PM a work order came from. Both links are nullable and are
            // added only now, because aquote and apm were created after aworkorder.
            await ExecQueryAsync(@"ALTER TABLE aworkorder ADD column fromquoteid BIGINT REFERENCES aquote (id), ADD column frompmid BIGINT REFERENCES apm (id)");
            // Records the customer service request an item came from. acustomerservicerequest
            // itself references aworkorderitem, so the two tables point at each other.
            await ExecQueryAsync(@"ALTER TABLE aworkorderitem ADD column fromcsrid BIGINT REFERENCES acustomerservicerequest (id)");

            //VIEW: viewworkorder
            await ExecQueryAsync(@"CREATE VIEW viewworkorder AS select aworkorder.*, now() - aworkorder.createddate as expwoage from aworkorder");


            //NOTIFICATIONS
            //NOTE: linkreportid once reference to Report is set so a link can be sent, but there is no reason to link foreign, if report is deleted sub will auto deactivate and give warning
            await ExecQueryAsync(@"CREATE TABLE anotifysubscription (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, userid BIGINT NOT NULL REFERENCES auser (id) ON DELETE CASCADE, ayatype INTEGER NOT NULL, eventtype INTEGER NOT NULL, advancenotice INTERVAL NOT NULL, idvalue BIGINT NOT NULL, decvalue DECIMAL(28,8) NOT NULL, agevalue INTERVAL NOT NULL,  deliverymethod INTEGER NOT NULL, deliveryaddress TEXT, linkreportid BIGINT, tags VARCHAR(255) ARRAY)");
            //NOTE: On delete cascade with these two, deleting a subscription deletes all the history of notes sent due to the subscription
            await ExecQueryAsync(@"CREATE TABLE anotifyevent (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, created TIMESTAMPTZ NOT NULL, ayatype INTEGER NOT NULL, objectid BIGINT NOT NULL, name TEXT NOT NULL, eventtype INTEGER NOT NULL, notifysubscriptionid BIGINT NOT NULL REFERENCES anotifysubscription(id) ON DELETE CASCADE, userid BIGINT NOT NULL REFERENCES auser (id) ON DELETE CASCADE, eventdate TIMESTAMPTZ NOT NULL, decvalue DECIMAL(28,8) NULL, message TEXT)");
            // In-app notifications cascade with both their user and their subscription. fetched is
            // required, so inserts must state it.
            await ExecQueryAsync(@"CREATE TABLE ainappnotification (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, userid BIGINT NOT NULL REFERENCES auser (id) ON DELETE CASCADE, created TIMESTAMPTZ NOT NULL, ayatype INTEGER NOT NULL, objectid BIGINT NOT NULL, name TEXT NOT NULL, agevalue INTERVAL, eventtype INTEGER NOT NULL, decvalue DECIMAL(28,8) NULL, notifysubscriptionid BIGINT NOT NULL REFERENCES anotifysubscription(id) ON DELETE CASCADE, message TEXT, fetched BOOL NOT NULL)");
            // Delivery log rows hold notifysubscriptionid with no foreign key, so they survive the
            // deletion of their subscription, unlike anotifyevent and ainappnotification above.
            await ExecQueryAsync(@"CREATE TABLE anotifydeliverylog (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, processed TIMESTAMPTZ NOT NULL, objectid BIGINT NOT NULL,  notifysubscriptionid BIGINT NOT NULL, fail BOOL NOT NULL, error TEXT)");

            //CUSTOMER NOTIFICATIONS
            //NOTE: customer app notification subscription always goes to customer contact users
            await ExecQueryAsync(@"CREATE TABLE acustomernotifysubscription (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, translationid BIGINT NOT NULL REFERENCES atranslation (id) NOT NULL, languageoverride TEXT NOT NULL, timezoneoverride TEXT NOT NULL, currencyname TEXT NOT NULL, hour12 BOOL NOT NULL, customertags VARCHAR(255) ARRAY, ayatype INTEGER NOT NULL, eventtype INTEGER NOT NULL, advancenotice INTERVAL NOT NULL, idvalue BIGINT NOT NULL, decvalue DECIMAL(28,8) NOT NULL, agevalue INTERVAL NOT NULL, linkreportid BIGINT, template TEXT NOT NULL, subject TEXT NOT NULL, tags VARCHAR(255) ARRAY)");
            //NOTE: On delete cascade with these two, deleting a subscription deletes all the history of notes sent due to the subscription
            await ExecQueryAsync(@"CREATE TABLE acustomernotifyevent (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, created TIMESTAMPTZ NOT NULL, ayatype INTEGER NOT NULL, objectid BIGINT NOT NULL, name TEXT NOT NULL, eventtype INTEGER NOT NULL, customernotifysubscriptionid BIGINT NOT NULL REFERENCES acustomernotifysubscription(id) ON DELETE CASCADE, customerid BIGINT NOT NULL REFERENCES acustomer (id) ON DELETE CASCADE, eventdate TIMESTAMPTZ NOT NULL, decvalue DECIMAL(28,8) NULL)");
            // The customer delivery log follows the same rule: no foreign key to its subscription,
            // so its rows remain after the subscription is deleted.
            await ExecQueryAsync(@"CREATE TABLE acustomernotifydeliverylog (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, processed TIMESTAMPTZ NOT NULL, objectid BIGINT NOT NULL,  customernotifysubscriptionid BIGINT NOT NULL, fail BOOL NOT NULL, error TEXT)");



            //METERS
            await ExecQueryAsync(@"CREATE TABLE aunitmeterreading (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, meterdate TIMESTAMPTZ NOT NULL, notes TEXT, meter BIGINT NOT NULL, unitid BIGINT NOT NULL REFERENCES aunit(id) ON DELETE CASCADE, workorderitemunitid BIGINT REFERENCES aworkorderitemunit(id) ON DELETE SET NULL)");

            //LOGO
            await ExecQueryAsync(@"CREATE TABLE alogo (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, large bytea, largetype TEXT, medium bytea, mediumtype TEXT, small bytea, smalltype TEXT)");


            //REPORTS
            await ExecQueryAsync(@"CREATE TABLE areport (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, name TEXT NOT NULL, active BOOL NOT NULL, notes TEXT, roles INTEGER NOT NULL, atype INTEGER NOT NULL, includewoitemdescendants BOOL, template TEXT, style TEXT, jsprerender TEXT, jshelpers TEXT, rendertype INTEGER NOT NULL, headertemplate TEXT, footertemplate TEXT, displayheaderfooter BOOL, paperformat INTEGER NOT NULL, landscape BOOL, marginoptionsbottom TEXT, marginoptionsleft TEXT, marginoptionsright TEXT, marginoptionstop TEXT, pageranges TEXT, prefercsspagesize BOOL, printbackground BOOL, scale DECIMAL(10,5), UNIQUE(name,atype))");


            //Global reports
            await ExecQueryAsync(@"ALTER TABLE aglobalbizsettings ADD column customerdefaultworkorderreportid BIGINT REFERENCES areport(id) ");
            // Five tag-selected report slots join the default slot, each an optional reference to
            // areport. They are added only now because areport did not exist earlier. UNIQUE(name,
            // atype) on areport lets two reports share a name only when their types differ.
            await ExecQueryAsync(@"ALTER TABLE aglobalbizsettings ADD column customertagworkorderreport1id BIGINT REFERENCES areport(id) ");
            await ExecQueryAsync(@"ALTER TABLE aglobalbizsettings ADD column customertagworkorderreport2id BIGINT REFERENCES areport(id) ");
            await ExecQueryAsync(@"ALTER TABLE aglobalbizsettings ADD column customertagworkorderreport3id BIGINT REFERENCES areport(id) ");
            await ExecQueryAsync(@"ALTER TABLE aglobalbizsettings ADD column customertagworkorderreport4id BIGINT REFERENCES areport(id) ");
            await ExecQueryAsync(@"ALTER TABLE aglobalbizsettings ADD column customertagworkorderreport5id BIGINT REFERENCES areport(id) ");


            // Called only after areport exists and the settings table can reference it.
            await PrimeData.PrimeReportTemplates();


            //DASH BOARD
            await ExecQueryAsync(@"CREATE TABLE adashboardview (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, userid BIGINT NOT NULL UNIQUE, view TEXT NOT NULL)");

            // The level becomes 1 here, before the two views below are created. If either view
            // statement throws, the stored level already reads 1, so a later start will not enter
            // this block again to create them.
            await SetSchemaLevelAsync(++currentSchema);

            //parts data list view with serials
            await ExecQueryAsync(@"CREATE OR REPLACE VIEW viewpartsdatalist  AS SELECT APART.*,	AMAN.NAME AS MANNAME, AMAN.ID AS MANID,	AWHOLE.NAME AS WHOLENAME,AWHOLE.ID AS WHOLEID, AALTWHOLE.NAME AS ALTWHOLENAME, AALTWHOLE.ID AS ALTWHOLEID, (SELECT ARRAY_TO_STRING(ARRAY_AGG(serial),', ') FROM APARTSERIAL	WHERE PARTID = APART.ID GROUP BY PARTID) AS PARTSERIALS FROM APART LEFT JOIN AVENDOR AS AMAN ON (APART.MANUFACTURERID = AMAN.ID) LEFT JOIN AVENDOR AS AWHOLE ON (APART.WHOLESALERID = AWHOLE.ID) LEFT JOIN AVENDOR AS AALTWHOLE ON (APART.ALTERNATIVEWHOLESALERID = AALTWHOLE.ID)");

            //schedule view of work order scheduled users
            await ExecQueryAsync(@"CREATE VIEW VIEWSCHEDULEWORKORDER AS SELECT AWORKORDERITEMSCHEDULEDUSER.ID AS WOITEMSCHEDUSERID, AWORKORDERITEMSCHEDULEDUSER.USERID AS SCHEDUSERID, AWORKORDERITEMSCHEDULEDUSER.STARTDATE, AWORKORDERITEMSCHEDULEDUSER.STOPDATE, AWORKORDER.SERIAL, ACUSTOMER.NAME AS CUSTOMERNAME, AWORKORDERSTATUS.COLOR AS WORKORDERSTATUSCOLOR, AWORKORDERSTATUS.COMPLETED AS WORKORDERSTATUSCOMPLETED, AWORKORDERSTATUS.LOCKED AS WORKORDERSTATUSLOCKED, AWORKORDERITEMSTATUS.COLOR AS WORKORDERITEMSTATUSCOLOR, AWORKORDERITEMPRIORITY.COLOR AS WORKORDERITEMPRIORITYCOLOR FROM AWORKORDERITEMSCHEDULEDUSER LEFT JOIN AWORKORDERITEM ON AWORKORDERITEMSCHEDULEDUSER.WORKORDERITEMID = AWORKORDERITEM.ID LEFT JOIN AWORKORDER ON AWORKORDERITEM.WORKORDERID = AWORKORDER.ID LEFT JOIN ACUSTOMER ON AWORKORDER.CUSTOMERID = ACUSTOMER.ID LEFT JOIN AWORKORDERSTATUS ON AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID LEFT JOIN AWORKORDERITEMSTATUS ON AWORKORDERITEM.WORKORDERITEMSTATUSID = AWORKORDERITEMSTATUS.ID LEFT JOIN AWORKORDERITEMPRIORITY ON AWORKORDERITEM.WORKORDERITEMPRIORITYID = AWORKORDERITEMPRIORITY.ID");
        }


        //===
        //                    ******  SCHEMA 2   ******
        if (currentSchema < 2)
        {
            // Block 2 adds five UI strings in four languages. Each INSERT ... SELECT adds one row
            // for every atranslation row whose baselanguage matches: none if there is no such
            // translation, several if there are several. Nothing stops a key from being added
            // twice.
            LogUpdateMessage(log);
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ImportNewRecords', 'Import new records' FROM atranslation t  where t.baselanguage = 'en'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'UpdateExistingRecords', 'Update existing records' FROM atranslation t  where t.baselanguage = 'en'"
            );
            // This string is not verbatim, so \r\n becomes a real carriage return and line feed in
            // the stored display text; the @ strings around it contain no escapes.
            await ExecQueryAsync(
                "INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AdminImportUpdateWarning', 'Warning: you are about to permanently change multiple objects.\r\nAre you sure?' FROM atranslation t  where t.baselanguage = 'en'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'FileToImport', 'File to import' FROM atranslation t  where t.baselanguage = 'en'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ProcessCompleted', 'Process completed' FROM atranslation t  where t.baselanguage = 'en'"
            );

            // The same five keys again for baselanguage 'es'; the 'fr' and 'de' groups below
            // follow the same pattern.
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ImportNewRecords', 'Importar nuevos registros' FROM atranslation t  where t.baselanguage = 'es'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'UpdateExistingRecords', 'Actualizar registros existentes' FROM atranslation t  where t.baselanguage = 'es'"
            );
            await ExecQueryAsync(
                "INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AdminImportUpdateWarning', 'Advertencia: está a punto de cambiar varios objetos de forma permanente.\r\n¿Está seguro?' FROM atranslation t  where t.baselanguage = 'es'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'FileToImport', 'Archivo a importar' FROM atranslation t  where t.baselanguage = 'es'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ProcessCompleted', 'Proceso completado' FROM atranslation t  where t.baselanguage = 'es'"
            );

            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ImportNewRecords', 'Importer de nouveaux enregistrements' FROM atranslation t  where t.baselanguage = 'fr'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'UpdateExistingRecords', 'Mettre à jour les enregistrements existants' FROM atranslation t  where t.baselanguage = 'fr'"
            );
            await ExecQueryAsync(
                "INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AdminImportUpdateWarning', 'Avertissement: vous êtes sur le point de modifier définitivement plusieurs objets.\r\nÊtes-vous sûr?' FROM atranslation t  where t.baselanguage = 'fr'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'FileToImport', 'Fichier à importer' FROM atranslation t  where t.baselanguage = 'fr'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ProcessCompleted', 'Processus terminé' FROM atranslation t  where t.baselanguage = 'fr'"
            );

            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ImportNewRecords', 'Importieren Sie neue Datensätze' FROM atranslation t  where t.baselanguage = 'de'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'UpdateExistingRecords', 'Aktualisieren Sie vorhandene Datensätze' FROM atranslation t  where t.baselanguage = 'de'"
            );
            await ExecQueryAsync(
                "INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AdminImportUpdateWarning', 'Warnung: Sie sind dabei, mehrere Objekte dauerhaft zu ändern.\r\nSind Sie sicher?' FROM atranslation t  where t.baselanguage = 'de'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'FileToImport', 'Zu importierende Datei' FROM atranslation t  where t.baselanguage = 'de'"
            );
            await ExecQueryAsync(
                @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ProcessCompleted', 'Prozess abgeschlossen' FROM atranslation t  where t.baselanguage = 'de'"
            );
            // 1 becomes 2. The level is written only after all twenty inserts, so a failure
            // partway leaves the earlier inserts in place, and the next start runs the whole block
            // again, adding those keys a second time.
            await SetSchemaLevelAsync(++currentSchema);
        }

        //===
        //                    ******  SCHEMA 3   ******
        //loan unit default rate removed
        if (currentSchema < 3)
        {
            // Block 3 deletes every translation row with this key, across all translations, and
            // then drops aloanunit.defaultrate. DROP COLUMN throws if the column is already gone.
            LogUpdateMessage(log);
            await ExecQueryAsync(@"DELETE FROM atranslationitem where key = 'LoanUnitDefaultRate'");
            await ExecQueryAsync(@"ALTER TABLE aloanunit DROP COLUMN defaultrate;");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 4   ******
        //Store 3rd party application sync links in the DB
        if (currentSchema < 4)
        {
            // Block 4 creates three integration tables, adds their UI strings and redefines
            // AYGETNAME.
            LogUpdateMessage(log);
            // integrationappid and name are each unique, so there is one row per application id
            // and one per name; the uuid has no default and is supplied by the inserting code.
            await ExecQueryAsync(@"CREATE TABLE aintegration (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, integrationappid uuid NOT NULL UNIQUE, name TEXT NOT NULL UNIQUE, active BOOL NOT NULL, integrationdata TEXT )");

            // Item and log rows cascade with their integration. objectid and atype name any
            // object, with no foreign key.
            await ExecQueryAsync(@"CREATE TABLE aintegrationitem (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, integrationid BIGINT NOT NULL REFERENCES aintegration ON DELETE CASCADE, atype INTEGER NOT NULL, objectid BIGINT NOT NULL, integrationitemid TEXT NOT NULL, integrationitemname TEXT, lastsync TIMESTAMPTZ, integrationitemdata TEXT )");

            await ExecQueryAsync(@"CREATE TABLE aintegrationlog (id BIGINT GENERATED ALWAYS AS IDENTITY PRIMARY KEY, integrationid BIGINT NOT NULL REFERENCES aintegration ON DELETE CASCADE, created TIMESTAMPTZ NOT NULL, statustext TEXT NOT NULL)");

            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'IntegrationList', 'Integrated applications' FROM atranslation t  where t.baselanguage = 'en'");
            // English strings for the integration screens; the 'es', 'fr' and 'de' groups below
            // insert the same three keys.
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'Integration', 'Integrated application' FROM atranslation t  where t.baselanguage = 'en'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'IntegrationName', 'Name' FROM atranslation t  where t.baselanguage = 'en'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'IntegrationList', 'Aplicaciones integradas' FROM atranslation t  where t.baselanguage = 'es'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'Integration', 'Aplicación integrada' FROM atranslation t  where t.baselanguage = 'es'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'IntegrationName', 'Nombre' FROM atranslation t  where t.baselanguage = 'es'");

            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'IntegrationList', 'Applications intégrées' FROM atranslation t  where t.baselanguage = 'fr'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'Integration', 'Application intégrée' FROM atranslation t  where t.baselanguage = 'fr'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'IntegrationName', 'Nom' FROM atranslation t  where t.baselanguage = 'fr'");

            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'IntegrationList', 'Integrierte Anwendungen' FROM atranslation t  where t.baselanguage = 'de'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'Integration', 'Integrierte Anwendung' FROM atranslation t  where t.baselanguage = 'de'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'IntegrationName', 'Name' FROM atranslation t  where t.baselanguage = 'de'");
            //scalar function
            await ExecQueryAsync(@"
CREATE OR REPLACE FUNCTION PUBLIC.AYGETNAME(IN AYOBJECTID BIGINT, IN AYATYPE INTEGER,TRANSLATIONID integer) RETURNS TEXT AS $BODY$
DECLARE
  aytable TEXT DEFAULT '';
  aynamecolumn TEXT DEFAULT 'name';  
  aytkey TEXT DEFAULT 'no';
  returnstr TEXT DEFAULT '';
BEGIN	
	case ayatype
        when 0 then aytkey= 'NoType';
        when 1 then aytkey= 'Global';
		when 2 then return 'FormUserOptions';
		when 3 then aytable = 'auser';
        when 4 then aytkey= 'ServerState';
		when 5 then aytkey= 'License';
		when 6 then aytkey= 'LogFile';
		when 7 then aytkey= 'PickListTemplate';
        when 8 then aytable = 'acustomer';
		when 9 then aytkey= 'ServerJob';
        when 10 then aytable = 'acontract';
		when 11 then aytkey= 'TrialSeeder';
		when 12 then aytkey= 'ServerMetrics';
        when 13 then aytable =  'atranslation';
		when 14 then aytkey= 'UserOptions';
        when 15 then aytable = 'aheadoffice';
        when 16 then aytable = 'aloanunit';
        when 17 then aytable = 'afileattachment'; aynamecolumn ='displayfilename';
        when 18 then aytable = 'adatalistsavedfilter';
        when 19 then aytable = 'aformcustom'; aynamecolumn = 'formkey';
        when 20 then aytable = 'apart';
        when 21 then aytable = 'apm'; aynamecolumn ='serial';
        when 22 then aytkey= 'PMItem';
        when 23 then aytkey= 'WorkOrderItemExpense';
        when 24 then aytkey= 'WorkOrderItemLabor';
        when 25 then aytable = 'aproject';
        when 26 then aytable = 'apurchaseorder'; aynamecolumn = 'serial';
        when 27 then aytable = 'aquote'; aynamecolumn = 'serial';
        when 28 then aytkey= 'QuoteItem';
        when 29 then aytkey= 'WorkOrderItemLoan';
        when 30 then aytkey= 'WorkOrderItemPart';
        when 31 then aytable = 'aunit'; aynamecolumn = 'serial';
        when 32 then aytable = 'aunitmodel'; aynamecolumn = 'name';
        when 33 then aytable = 'avendor';
        when 34 then aytable = 'aworkorder'; aynamecolumn = 'serial';
        when 35 then aytkey= 'WorkOrderItem';
        when 36 then aytkey= 'WorkOrderItemExpense';
        when 37 then aytkey= 'WorkOrderItemLabor';
        when 38 then aytkey= 'WorkOrderItemLoan';
        when 39 then aytkey= 'WorkOrderItemPart';
        when 40 then aytkey= 'WorkOrderItemPartRequest';
        when 41 then aytkey= 'WorkOrderItemScheduledUser';
        when 42 then aytkey= 'WorkOrderItemTask';
        when 43 then aytkey= 'WorkOrderItemTravel';
        when 44 then aytkey= 'WorkOrderItemUnit';
        when 45 then aytkey= 'WorkOrderItemScheduledUser';
        when 46 then aytkey= 'WorkOrderItemTask';
		when 47 then aytkey= 'GlobalOps';
		when 48 then aytkey= 'BizMetrics';
		when 49 then aytkey= 'Backup';
		when 50 then aytable = 'ainappnotification';
		when 51 then aytkey= 'NotifySubscription';
        when 52 then aytable = 'areminder';
        when 53 then aytkey= 'UnitMeterReading';
        when 54 then aytable = 'acustomerservicerequest';
		when 56 then aytkey= 'OpsNotificationSettings';
        when 57 then aytable = 'areport';
		when 58 then aytkey= 'DashBoardView';
		when 59 then aytable = 'acustomernote';	 aynamecolumn = 'notedate';
        when 60 then aytable = 'amemo';
        when 61 then aytable = 'areview';
        when 62 then aytable = 'aservicerate';
        when 63 then aytable = 'atravelrate';
        when 64 then aytable = 'ataxcode';
        when 65 then aytable = 'apartassembly';
        when 66 then aytable = 'apartwarehouse';
        when 67 then aytable = 'apartinventory'; aynamecolumn='description';
        when 68 then return format('DataListColumnView %L', ayobjectid);
        when 71 then aytable = 'aworkorderstatus';
        when 72 then aytable = 'ataskgroup';
        when 73 then aytkey= 'WorkOrderItemOutsideService';
        when 74 then aytable = 'aworkorderitempriority';
        when 75 then aytable = 'aworkorderitemstatus';
        when 76 then aytkey= 'WorkOrderItemTravel';
        when 77 then aytkey= 'QuoteItemUnit';
        when 78 then aytable = 'aquotestatus';
        when 79 then aytkey= 'WorkOrderItemOutsideService';
        when 80 then aytkey= 'WorkOrderItemExpense';
        when 81 then aytkey= 'WorkOrderItemLabor';
        when 82 then aytkey= 'WorkOrderItemLoan';
        when 83 then aytkey= 'WorkOrderItemPart';
        when 84 then aytkey= 'CustomerNotifySubscription';
        when 85 then aytkey= 'WorkOrderItemScheduledUser';
        when 86 then aytkey= 'WorkOrderItemTask';
        when 87 then aytkey= 'WorkOrderItemTravel';
        when 88 then aytkey= 'WorkOrderItemUnit';
        when 89 then aytkey= 'WorkOrderItemOutsideService';        
        when 90 then aytkey= 'PartInventoryDataList';  
        when 91 then return 'PartInventoryRequestDataList synthetic unnamed object';
        when 92 then aytable = 'aintegration';

		   else
	    	  RETURN returnstr;
    end case;
    
	IF aytkey='no' then		
		EXECUTE format('SELECT %I FROM %I WHERE id = %L', aynamecolumn, aytable, ayobjectid) INTO returnstr;
	else
		EXECUTE format('select display from atranslationitem where translationid=%L and key=%L', TRANSLATIONID, aytkey) INTO returnstr;	
	END if;
    RETURN returnstr;
END;
$BODY$ LANGUAGE PLPGSQL STABLE");
            // The AYGETNAME definition above keeps the same signature, so CREATE OR REPLACE swaps
            // the body in place. It adds type 91, which returns fixed text, and type 92, which
            // reads name from aintegration; all other arms are unchanged. 3 becomes 4.
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 5   ******
        if (currentSchema < 5)
        {
            // Block 5 adds three license type strings per language through the same
            // baselanguage-matched INSERT ... SELECT.
            LogUpdateMessage(log);
            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseType', 'License type' FROM atranslation t  where t.baselanguage = 'en'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseTypeSubscription', 'Subscription' FROM atranslation t  where t.baselanguage = 'en'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseTypePerpetual', 'Perpetual' FROM atranslation t  where t.baselanguage = 'en'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseType', 'Tipo de licencia' FROM atranslation t  where t.baselanguage = 'es'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseTypeSubscription', 'Suscripción' FROM atranslation t  where t.baselanguage = 'es'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseTypePerpetual', 'Perpetuo' FROM atranslation t  where t.baselanguage = 'es'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseType', 'Type de licence' FROM atranslation t  where t.baselanguage = 'fr'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseTypeSubscription', 'Abonnement' FROM atranslation t  where t.baselanguage = 'fr'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseTypePerpetual', 'Perpétuel' FROM atranslation t  where t.baselanguage = 'fr'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseType', 'Lizenz-Typ' FROM atranslation t  where t.baselanguage = 'de'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseTypeSubscription', 'Abonnement' FROM atranslation t  where t.baselanguage = 'de'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseTypePerpetual', 'Ewig' FROM atranslation t  where t.baselanguage = 'de'");

            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 6   ******
        if (currentSchema < 6)
        {
            // Block 6 adds a login flag to auser and its label.
            LogUpdateMessage(log);
            // allowlogin is added nullable with no default, so every existing row reads NULL until
            // the next statement runs.
            await ExecQueryAsync(@"ALTER TABLE auser ADD column allowlogin BOOL");
            // Only active users get true; inactive users keep NULL rather than false. A user with
            // active = false before this block has allowlogin NULL after it.
            await ExecQueryAsync(@"UPDATE auser SET allowlogin=true WHERE active=true");

            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AllowLogin', 'Allow login' FROM atranslation t  where t.baselanguage = 'en'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AllowLogin', 'Permitir acceso' FROM atranslation t  where t.baselanguage = 'es'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AllowLogin', 'Autoriser la connexion' FROM atranslation t  where t.baselanguage = 'fr'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AllowLogin', 'Login erlauben' FROM atranslation t  where t.baselanguage = 'de'");

            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 7   ******
        //New start up info labels for import counts
        if (currentSchema < 7)
        {
            // Block 7 adds three count labels and no schema change.
            LogUpdateMessage(log);
            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveTechUserCount', 'Active scheduleable Users' FROM atranslation t  where t.baselanguage = 'en'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveCustomerContactUserCount', 'Active Customer Contact login Users' FROM atranslation t  where t.baselanguage = 'en'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveInternalUserCount', 'Active internal Users' FROM atranslation t  where t.baselanguage = 'en'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveTechUserCount', 'Técnico de horario activo Usuarios' FROM atranslation t  where t.baselanguage = 'es'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveCustomerContactUserCount', 'Usuarios de inicio de sesión de contacto de cliente activo' FROM atranslation t  where t.baselanguage = 'es'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveInternalUserCount', 'Usuarios internos activos' FROM atranslation t  where t.baselanguage = 'es'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveTechUserCount', 'Utilisateurs planifiables actifs' FROM atranslation t  where t.baselanguage = 'fr'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveCustomerContactUserCount', 'Utilisateurs de connexion de contact client actifs' FROM atranslation t  where t.baselanguage = 'fr'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveInternalUserCount', 'Utilisateurs internes actifs' FROM atranslation t  where t.baselanguage = 'fr'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveTechUserCount', 'Aktive planbare Benutzer' FROM atranslation t  where t.baselanguage = 'de'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveCustomerContactUserCount', 'Aktive Kundenkontakt-Login-Benutzer' FROM atranslation t  where t.baselanguage = 'de'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ActiveInternalUserCount', 'Aktive interne Benutzer' FROM atranslation t  where t.baselanguage = 'de'");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 8   ******
        //progress for very long running jobs
        if (currentSchema < 8)
        {
            // Block 8 adds a nullable progress column to aopsjob, so existing job rows read NULL.
            LogUpdateMessage(log);
            await ExecQueryAsync(@"ALTER TABLE aopsjob ADD column progress TEXT");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 9   ******
        //New text for new work order report prime
        if (currentSchema < 9)
        {
            // Block 9 adds one key in four languages.
            LogUpdateMessage(log);
            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NewWorkOrder', 'New work order' FROM atranslation t  where t.baselanguage = 'en'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NewWorkOrder', 'nueva orden de trabajo' FROM atranslation t  where t.baselanguage = 'es'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NewWorkOrder', 'Nouvel ordre de travail' FROM atranslation t  where t.baselanguage = 'fr'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NewWorkOrder', 'Neuer Arbeitsauftrag' FROM atranslation t  where t.baselanguage = 'de'");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 10   ******
        //include manufacturer in part list query
        if (currentSchema < 10)
        {
            // Block 10 replaces viewpartinventorylist to add manufacturer columns.
            LogUpdateMessage(log);
            // CREATE OR REPLACE VIEW accepts a new definition only if the existing columns keep
            // their names, types and order; new columns may only be added at the end. That is why
            // manufacturername and manufacturerid come last. reorderqty is minimum minus (on hand
            // + on order - committed), with a floor of 0. Minimum 20, on hand 7, on order 9 and
            // committed 4 give 20 - (7 + 9 - 4) = 8; a minimum of 5 in the same case gives 0.
            await ExecQueryAsync(@"
CREATE OR REPLACE VIEW public.viewpartinventorylist
 AS
 SELECT apart.id AS partid,
    apart.name AS partname,
    apart.description AS partdescription,
    apart.active AS partactive,
    apart.cost AS partcost,
    apart.retail AS partretail,
    apart.tags AS parttags,
    apartwarehouse.id AS partwarehouseid,
    apartwarehouse.name AS partwarehousename,
    awholesaler.name AS wholesalername,
    awholesaler.id AS wholesalerid,
    aaltwholesaler.id AS altwholesalerid,
    aaltwholesaler.name AS altwholesalername,	
    vpartinventorynow.balance AS onhandqty,
    COALESCE(vpartsonorder.quantityonorder, 0::numeric) AS onorderqty,
    COALESCE(vpartsonordercommitted.quantityonordercommitted, 0::numeric) AS onordercommittedqty,
    COALESCE(apartstocklevel.minimumquantity, 0::numeric) AS restockminqty,
    GREATEST(COALESCE(apartstocklevel.minimumquantity, 0::numeric) - (COALESCE(vpartinventorynow.balance, 0::numeric) + COALESCE(vpartsonorder.quantityonorder, 0::numeric) - COALESCE(vpartsonordercommitted.quantityonordercommitted, 0::numeric)), 0::numeric) AS reorderqty,
    vpartinventorynow.id AS partinventoryid,
    vpartinventorynow.description AS partinventorydescription,
    amanufacturer.name AS manufacturername,
	amanufacturer.id AS manufacturerid
   FROM vpartinventorynow
     LEFT JOIN vpartsonordercommitted ON vpartinventorynow.partid = vpartsonordercommitted.partid AND vpartinventorynow.partwarehouseid = vpartsonordercommitted.partwarehouseid
     LEFT JOIN vpartsonorder ON vpartinventorynow.partid = vpartsonorder.partid AND vpartinventorynow.partwarehouseid = vpartsonorder.partwarehouseid
     LEFT JOIN apart ON vpartinventorynow.partid = apart.id
     LEFT JOIN apartwarehouse ON vpartinventorynow.partwarehouseid = apartwarehouse.id
     LEFT JOIN avendor awholesaler ON apart.wholesalerid = awholesaler.id
     LEFT JOIN avendor aaltwholesaler ON apart.alternativewholesalerid = aaltwholesaler.id
	 LEFT JOIN avendor amanufacturer ON apart.manufacturerid = amanufacturer.id
     LEFT JOIN apartstocklevel ON apartstocklevel.partid = apart.id AND apartstocklevel.partwarehouseid = vpartinventorynow.partwarehouseid;
");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 11   ******
        //New text for new customer report prime
        if (currentSchema < 11)
        {
            // Block 11 adds one key in four languages.
            LogUpdateMessage(log);
            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NewCustomer', 'New customer' FROM atranslation t  where t.baselanguage = 'en'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NewCustomer', 'Nuevo cliente' FROM atranslation t  where t.baselanguage = 'es'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NewCustomer', 'Nouveau client' FROM atranslation t  where t.baselanguage = 'fr'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NewCustomer', 'Neukunde' FROM atranslation t  where t.baselanguage = 'de'");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 12   ******
        //New notification type Direct SMTP
        if (currentSchema < 12)
        {
            // Block 12 adds one notification label in four languages.
            LogUpdateMessage(log);
            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NotifyEventDirectSMTPMessage', 'On request SMTP' FROM atranslation t  where t.baselanguage = 'en'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NotifyEventDirectSMTPMessage', 'Bajo petición SMTP' FROM atranslation t  where t.baselanguage = 'es'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NotifyEventDirectSMTPMessage', 'SMTP demandé' FROM atranslation t  where t.baselanguage = 'fr'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'NotifyEventDirectSMTPMessage', 'Auf Anfrage SMTP' FROM atranslation t  where t.baselanguage = 'de'");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 13   ******
        //user names no longer need to be unique
        if (currentSchema < 13)
        {
            // Block 13 removes the uniqueness of user names.
            LogUpdateMessage(log);
            // auser_name_key is the name PostgreSQL gives the inline UNIQUE on auser.name in the
            // fresh schema. Dropping it lets two users share a name, while login stays unique. The
            // statement throws if no constraint has that name.
            await ExecQueryAsync(@"ALTER TABLE auser DROP CONSTRAINT auser_name_key;");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 14   ******
        //postal added to address on all objects that carry an address
        if (currentSchema < 14)
        {
            // Block 14 adds a nullable addresspostal column to each table that carries an address;
            // existing rows read NULL.
            LogUpdateMessage(log);
            await ExecQueryAsync(@"ALTER TABLE aglobalbizsettings ADD COLUMN addresspostal TEXT;");
            await ExecQueryAsync(@"ALTER TABLE acustomer ADD COLUMN addresspostal TEXT;");
            await ExecQueryAsync(@"ALTER TABLE aheadoffice ADD COLUMN addresspostal TEXT;");
            await ExecQueryAsync(@"ALTER TABLE avendor ADD COLUMN addresspostal TEXT;");
            await ExecQueryAsync(@"ALTER TABLE aunit ADD COLUMN addresspostal TEXT;");
            // viewworkorder is built on aworkorder.*, so it does not show this column until block
            // 15 creates the view again.
            await ExecQueryAsync(@"ALTER TABLE aworkorder ADD COLUMN addresspostal TEXT;");
            await ExecQueryAsync(@"ALTER TABLE aquote ADD COLUMN addresspostal TEXT;");
            await ExecQueryAsync(@"ALTER TABLE apm ADD COLUMN addresspostal TEXT;");


            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AddressPostal', 'Postal / ZIP code' FROM atranslation t  where t.baselanguage = 'en'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AddressPostal', 'Código postal' FROM atranslation t  where t.baselanguage = 'es'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AddressPostal', 'Code postal' FROM atranslation t  where t.baselanguage = 'fr'");
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'AddressPostal', 'Postleitzahl' FROM atranslation t  where t.baselanguage = 'de'");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 15   ******
        //recreate viewworkorder so it picks up the columns added to aworkorder
        if (currentSchema < 15)
        {
            // Block 15 rebuilds viewworkorder.
            LogUpdateMessage(log);
            // PostgreSQL expands * when a view is created, so viewworkorder kept aworkorder's
            // block 1 columns and lacked addresspostal. CREATE OR REPLACE cannot do this, because
            // the new column would land before expwoage, in the middle of the list. Dropping the
            // view and creating it again expands * anew. DROP without IF EXISTS throws if the view
            // is absent.
            await ExecQueryAsync(@"DROP VIEW viewworkorder");
            // expwoage is now() minus createddate, an interval computed at query time: a work
            // order created 36 hours before the query shows 1 day 12:00:00.
            await ExecQueryAsync(@"CREATE VIEW viewworkorder AS SELECT aworkorder.*, now() - aworkorder.createddate AS expwoage FROM aworkorder");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 16   ******
        //My preferences missing all saveas button
        if (currentSchema < 16)
        {
            // Block 16 adds one key in four languages.
            LogUpdateMessage(log);
            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'SaveAs', 'Save as' FROM atranslation t  where t.baselanguage = 'en'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'SaveAs', 'Guardar como' FROM atranslation t  where t.baselanguage = 'es'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'SaveAs', 'Enregistrer sous' FROM atranslation t  where t.baselanguage = 'fr'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'SaveAs', 'Speichern unter' FROM atranslation t  where t.baselanguage = 'de'");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 17   ******
        //version check
        if (currentSchema < 17)
        {
            // Block 17 adds one key in four languages.
            LogUpdateMessage(log);
            //UI Translations
            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ServerUpdateAvailable', 'New version available' FROM atranslation t  where t.baselanguage = 'en'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ServerUpdateAvailable', 'Nueva versión disponible' FROM atranslation t  where t.baselanguage = 'es'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ServerUpdateAvailable', 'Nouvelle version disponible' FROM atranslation t  where t.baselanguage = 'fr'");


            await ExecQueryAsync(
            @"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'ServerUpdateAvailable', 'Neue Version verfügbar' FROM atranslation t  where t.baselanguage = 'de'");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 18   ******
        //Add license countdown number translation label
        if (currentSchema < 18)
        {
            // Block 18 adds one key in four languages, each as a single-line statement.
            LogUpdateMessage(log);
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseExpirationDays', 'Days before license expires' FROM atranslation t where t.baselanguage = 'en'");
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseExpirationDays', 'Días antes de que caduque la licencia' FROM atranslation t where t.baselanguage = 'es'");
            // Doubled single quotes inside the SQL literal store one apostrophe, so l''expiration
            // is stored as l'expiration.
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseExpirationDays', 'Jours avant l''expiration de la licence' FROM atranslation t where t.baselanguage = 'fr'");
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'LicenseExpirationDays', 'Tage vor Ablauf der Lizenz' FROM atranslation t where t.baselanguage = 'de'");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 19   ******
        //Manual email send hook from UI
        if (currentSchema < 19)
        {
            // Block 19 adds three keys in four languages.
            LogUpdateMessage(log);
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'BatchDirectSMTP', 'Batch email job' FROM atranslation t where t.baselanguage = 'en'");
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'SendEmail', 'Send email' FROM atranslation t where t.baselanguage = 'en'");
            // A non-verbatim string again, so \r\n is stored as real line-break characters, as in
            // block 2.
            await ExecQueryAsync("INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'EmailMultipleObjectsWarning', 'Warning: you are about to send an email to multiple objects.\r\nAre you sure?' FROM atranslation t where t.baselanguage = 'en'");

            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'BatchDirectSMTP', 'Trabajo de correo electrónico por lotes' FROM atranslation t where t.baselanguage = 'es'");
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'SendEmail', 'Enviar correo electrónico' FROM atranslation t where t.baselanguage = 'es'");
            await ExecQueryAsync("INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'EmailMultipleObjectsWarning', 'Advertencia: está a punto de enviar un correo electrónico a varios objetos.\r\n¿Está seguro?' FROM atranslation t where t.baselanguage = 'es'");


            // Doubled apostrophes again: d''e-mail is stored as d'e-mail.
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'BatchDirectSMTP', 'Tâche d''e-mail par lots' FROM atranslation t where t.baselanguage = 'fr'");
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'SendEmail', 'Envoyer un e-mail' FROM atranslation t where t.baselanguage = 'fr'");
            await ExecQueryAsync("INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'EmailMultipleObjectsWarning', 'Avertissement : vous êtes sur le point d''envoyer un e-mail à plusieurs objets.\r\nÊtes-vous sûr?' FROM atranslation t where t.baselanguage = 'fr'");


            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'BatchDirectSMTP', 'Batch-E-Mail-Job' FROM atranslation t where t.baselanguage = 'de'");
            await ExecQueryAsync(@"INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'SendEmail', 'E-Mail senden' FROM atranslation t where t.baselanguage = 'de'");
            await ExecQueryAsync("INSERT INTO atranslationitem(translationid,key,display) SELECT t.id, 'EmailMultipleObjectsWarning', 'Warnung: Sie sind im Begriff, eine E-Mail an mehrere Objekte zu senden.\r\nSind Sie sicher?' FROM atranslation t where t.baselanguage = 'de'");
            await SetSchemaLevelAsync(++currentSchema);
        }

        //                    ******  SCHEMA 20   ******
        //currency and decimal value columns set to DECIMAL(28,8), dependent views rebuilt
        if (currentSchema < DESIRED_SCHEMA_LEVEL)
        {
            // This guard reads DESIRED_SCHEMA_LEVEL instead of the literal 20. While the constant
            // is 20 the two agree, but with the constant raised, a database already at 20 would
            // pass this guard too.
            LogUpdateMessage(log);
            // PostgreSQL refuses to change a column's type while a view reads that column. These
            // two views read apart.cost and apart.retail, so they are dropped here and built again
            // at the end of the block. IF EXISTS lets each drop pass when its view is missing.
            await ExecQueryAsync(@"DROP VIEW IF EXISTS viewpartsdatalist");
            await ExecQueryAsync(@"DROP VIEW IF EXISTS viewpartinventorylist");

            // Each ALTER sets the type even where the column already has it, as on a database
            // built by block 1, which creates these columns as DECIMAL(28,8). Stored values are
            // converted; a value with more than 20 digits before the decimal point cannot fit, and
            // the statement throws.
            await ExecQueryAsync(@"ALTER TABLE aservicerate ALTER COLUMN cost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aservicerate ALTER COLUMN charge SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE atravelrate ALTER COLUMN cost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE atravelrate ALTER COLUMN charge SET DATA TYPE DECIMAL(28,8);");
            // These two apart columns are the ones the dropped views read; with those views in
            // place, this statement and the next would fail.
            await ExecQueryAsync(@"ALTER TABLE apart ALTER COLUMN cost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apart ALTER COLUMN retail SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apurchaseorderitem ALTER COLUMN purchaseordercost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apurchaseorderitem ALTER COLUMN receivedcost SET DATA TYPE DECIMAL(28,8);");
            // ALTER TYPE keeps the existing defaults and NOT NULL rules, so the loan unit cost
            // columns still default to 0 and the sale rates still have no default.
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN ratehourcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN ratehalfdaycost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN ratedaycost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN rateweekcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN ratemonthcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN rateyearcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN ratehour SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN ratehalfday SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN rateday SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN rateweek SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN ratemonth SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aloanunit ALTER COLUMN rateyear SET DATA TYPE DECIMAL(28,8);");
            // For the work order children only money columns change; the quantity columns stay
            // DECIMAL(19,5).
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemexpense ALTER COLUMN totalcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemexpense ALTER COLUMN chargeamount SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemexpense ALTER COLUMN taxpaid SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemlabor ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemloan ALTER COLUMN cost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemloan ALTER COLUMN listprice SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemloan ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitempart ALTER COLUMN cost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitempart ALTER COLUMN listprice SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitempart ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemtravel ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemoutsideservice ALTER COLUMN repaircost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemoutsideservice ALTER COLUMN repairprice SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemoutsideservice ALTER COLUMN shippingcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aworkorderitemoutsideservice ALTER COLUMN shippingprice SET DATA TYPE DECIMAL(28,8);");
            // Quote children get the same fifteen columns as work order children, table for table:
            // three expense, one labor, three loan, three part, one travel and four outside
            // service.
            await ExecQueryAsync(@"ALTER TABLE aquoteitemexpense ALTER COLUMN totalcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemexpense ALTER COLUMN chargeamount SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemexpense ALTER COLUMN taxpaid SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemlabor ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemloan ALTER COLUMN cost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemloan ALTER COLUMN listprice SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemloan ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitempart ALTER COLUMN cost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitempart ALTER COLUMN listprice SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitempart ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemtravel ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemoutsideservice ALTER COLUMN repaircost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemoutsideservice ALTER COLUMN repairprice SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemoutsideservice ALTER COLUMN shippingcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE aquoteitemoutsideservice ALTER COLUMN shippingprice SET DATA TYPE DECIMAL(28,8);");
            // PM children get the same fifteen, in the same order.
            await ExecQueryAsync(@"ALTER TABLE apmitemexpense ALTER COLUMN totalcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemexpense ALTER COLUMN chargeamount SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemexpense ALTER COLUMN taxpaid SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemlabor ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemloan ALTER COLUMN cost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemloan ALTER COLUMN listprice SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemloan ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitempart ALTER COLUMN cost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitempart ALTER COLUMN listprice SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitempart ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemtravel ALTER COLUMN priceoverride SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemoutsideservice ALTER COLUMN repaircost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemoutsideservice ALTER COLUMN repairprice SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemoutsideservice ALTER COLUMN shippingcost SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE apmitemoutsideservice ALTER COLUMN shippingprice SET DATA TYPE DECIMAL(28,8);");
            // The five notification decvalue columns come last; none of them is read by the views
            // dropped above.
            await ExecQueryAsync(@"ALTER TABLE anotifysubscription ALTER COLUMN decvalue SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE anotifyevent ALTER COLUMN decvalue SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE ainappnotification ALTER COLUMN decvalue SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE acustomernotifysubscription ALTER COLUMN decvalue SET DATA TYPE DECIMAL(28,8);");
            await ExecQueryAsync(@"ALTER TABLE acustomernotifyevent ALTER COLUMN decvalue SET DATA TYPE DECIMAL(28,8);");


            // Recreated with the same text, so APART.* picks up apart's columns as they now stand.
            // PARTSERIALS joins a part's serials with ', ': serials A1 and B2 give 'A1, B2', in no
            // guaranteed order, and a part with no serials gets NULL because the subquery returns
            // no row.
            await ExecQueryAsync(@"CREATE OR REPLACE VIEW viewpartsdatalist  AS SELECT APART.*,	AMAN.NAME AS MANNAME, AMAN.ID AS MANID,	AWHOLE.NAME AS WHOLENAME,AWHOLE.ID AS WHOLEID, AALTWHOLE.NAME AS ALTWHOLENAME, AALTWHOLE.ID AS ALTWHOLEID, (SELECT ARRAY_TO_STRING(ARRAY_AGG(serial),', ') FROM APARTSERIAL	WHERE PARTID = APART.ID GROUP BY PARTID) AS PARTSERIALS FROM APART LEFT JOIN AVENDOR AS AMAN ON (APART.MANUFACTURERID = AMAN.ID) LEFT JOIN AVENDOR AS AWHOLE ON (APART.WHOLESALERID = AWHOLE.ID) LEFT JOIN AVENDOR AS AALTWHOLE ON (APART.ALTERNATIVEWHOLESALERID = AALTWHOLE.ID)");

            // Same definition as block 10's, so the column list matches what that block produced,
            // manufacturer columns last.
            await ExecQueryAsync(@"
                CREATE OR REPLACE VIEW public.viewpartinventorylist
                AS
                SELECT apart.id AS partid,
                    apart.name AS partname,
                    apart.description AS partdescription,
                    apart.active AS partactive,
                    apart.cost AS partcost,
                    apart.retail AS partretail,
                    apart.tags AS parttags,
                    apartwarehouse.id AS partwarehouseid,
                    apartwarehouse.name AS partwarehousename,
                    awholesaler.name AS wholesalername,
                    awholesaler.id AS wholesalerid,
                    aaltwholesaler.id AS altwholesalerid,
                    aaltwholesaler.name AS altwholesalername,	
                    vpartinventorynow.balance AS onhandqty,
                    COALESCE(vpartsonorder.quantityonorder, 0::numeric) AS onorderqty,
                    COALESCE(vpartsonordercommitted.quantityonordercommitted, 0::numeric) AS onordercommittedqty,
                    COALESCE(apartstocklevel.minimumquantity, 0::numeric) AS restockminqty,
                    GREATEST(COALESCE(apartstocklevel.minimumquantity, 0::numeric) - (COALESCE(vpartinventorynow.balance, 0::numeric) + COALESCE(vpartsonorder.quantityonorder, 0::numeric) - COALESCE(vpartsonordercommitted.quantityonordercommitted, 0::numeric)), 0::numeric) AS reorderqty,
                    vpartinventorynow.id AS partinventoryid,
                    vpartinventorynow.description AS partinventorydescription,
                    amanufacturer.name AS manufacturername,
                    amanufacturer.id AS manufacturerid
                FROM vpartinventorynow
                    LEFT JOIN vpartsonordercommitted ON vpartinventorynow.partid = vpartsonordercommitted.partid AND vpartinventorynow.partwarehouseid = vpartsonordercommitted.partwarehouseid
                    LEFT JOIN vpartsonorder ON vpartinventorynow.partid = vpartsonorder.partid AND vpartinventorynow.partwarehouseid = vpartsonorder.partwarehouseid
                    LEFT JOIN apart ON vpartinventorynow.partid = apart.id
                    LEFT JOIN apartwarehouse ON vpartinventorynow.partwarehouseid = apartwarehouse.id
                    LEFT JOIN avendor awholesaler ON apart.wholesalerid = awholesaler.id
                    LEFT JOIN avendor aaltwholesaler ON apart.alternativewholesalerid = aaltwholesaler.id
                    LEFT JOIN avendor amanufacturer ON apart.manufacturerid = amanufacturer.id
                    LEFT JOIN apartstocklevel ON apartstocklevel.partid = apart.id AND apartstocklevel.partwarehouseid = vpartinventorynow.partwarehouseid;
                ");

            // 19 becomes 20, the last numbered block.
            await SetSchemaLevelAsync(++currentSchema);
        }

        // A level above the target reaches this line only when the stored level started higher:
        // every `< N` guard was false and nothing was changed. Example: a stored 21 with this code
        // at 20 runs no block and throws here.
        if (currentSchema > DESIRED_SCHEMA_LEVEL)
            throw new ArgumentOutOfRangeException($"DB Schema error: the database has a newer schema version {currentSchema} than this version of GarroNex expects {DESIRED_SCHEMA_LEVEL}\nThis version of GarroNex is older than a previous version that was used with this database and is not compatible with the new database format.\nUpgrade GarroNex or restore a backup of the database from before the newer version of GarroNex was used.");

        // Logged only after a run that passed the early return; an up-to-date database returned
        // before reaching this line.
        log.LogInformation("Completed updating database schema to version {0}", currentSchema);

        //Just to side step a lot of bother if this is the very first time and the db is empty, prime with admin user etc. from normal prime routines
        if (PrimeEmptyDB)
        {
            // Runs last, after every block has brought the database to the target level, and only
            // for a run that started at level 0. It receives the same context that the schema
            // statements used.
            await PrimeData.PrimeSuperUserAccount(ct);
        }

    }

    //UPDATE SCHEMA LEVEL
    private static async Task SetSchemaLevelAsync(int nCurrentSchema)
    {
        // There is no WHERE clause, so every row of aschemaversion gets the level; the table holds
        // the one row inserted when it was created. This is called after a block's statements, so
        // the stored level names the last block that reached its level write.
        await ExecQueryAsync("UPDATE aschemaversion SET schema=" + nCurrentSchema);
    }
    private static async Task ExecQueryAsync(string q)
    {
        // Each statement gets its own command, with the connection opened before execution and
        // closed after it. With no transaction, each statement commits by itself as soon as it
        // runs. The command is disposed, but the connection belongs to the context and is only
        // closed.
        using (var cm = ct.Database.GetDbConnection().CreateCommand())
        {
            await ct.Database.OpenConnectionAsync();
            cm.CommandText = q;
            // The affected-row count is discarded; DDL, procedure and function definitions, and
            // INSERT ... SELECT statements all go through this same call.
            await cm.ExecuteNonQueryAsync();
            await ct.Database.CloseConnectionAsync();
        }
    }
    private static void LogUpdateMessage(ILogger log)
    {
        // Called at the top of each block, before ++currentSchema, so it names the level the block
        // is about to reach: at level 12 it logs 13. The log parameter shadows the static field,
        // and every caller passes that field.
        log.LogDebug($"Updating database to schema version {currentSchema + 1}");
    }


    //track schema starting value for update report/completion of startup or failure messages and retrieval
    private static int startingSchema = -1;
    //track result of final schema level untill next restart/schema update
    public static int currentSchema = -1;

}//eoc
