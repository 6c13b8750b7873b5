/*
 * Holds the state for a partial seeding class that builds fake records with Bogus. The constructor
 * creates one Faker with the English locale. The instance fields hold running totals for each
 * record kind, sets of names, lists of user and unit ids, and fixed tables of warranty and tag
 * values. Other parts of the class can share these fields across calls.
 */
using System.Collections.Generic;
using System.Security.Authentication;
using System.Text.Encodings.Web;
using Bogus;
using AyaNova.Biz;
using AyaNova.Models;
using Npgsql;
using System.Data.Common;
using System.IO.Compression;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using QRCoder;

namespace AyaNova.Util;
public partial class Seeder
{
    public Bogus.Faker Fake;
    public bool _e2e;
    public long RUNNING_COUNT;
    private long TCServices;
    private long TCGoods;
    private long TCBoth;
    public decimal TimeZoneOffset;
    private int TotalSeededUsers;
    /// <summary>
    /// A HashSet keeps each string once. Add returns false for a duplicate, so a name already in
    /// the set is never stored twice.
    /// </summary>
    public HashSet<string> HashUserNames = new HashSet<string>();
    public List<long> ServiceUserIds = new List<long>();
    public long KnownUserSubContractorId;
    public long KnownUserSubContractorRestrictedId;
    public long KnownUserTechId;
    public long KnownUserTechRestrictedId;
    public long KnownUserCustomerId;
    public long KnownUserCustomerRestrictedId;
    public long KnownCustomerForShadownUnitsId;
    public long KnownUserSalesId;
    public List<long> ShadowUnitIds = new List<long>();

    public HashSet<string> HashCompanyNames = new HashSet<string>();
    private int TotalSeededCustomers;
    private int TotalSeededHeadOffices;
    private int TotalSeededVendors;
    private int TotalSeededProjects;

    public HashSet<string> HashProjectNames = new HashSet<string>();

    public HashSet<string> HashRateNames = new HashSet<string>();
    private int TotalSeededServiceRates;
    private int TotalSeededTravelRates;

    public HashSet<string> HashUnitModelNames = new HashSet<string>();
    private int TotalSeededUnitModels;
    public HashSet<string> HashUnitNames = new HashSet<string>();

    /// <summary>
    /// The dictionary starts empty, so each key needs its own list created before ids can be
    /// appended to it.
    /// </summary>
    private Dictionary<long, List<long>> CustomerUnits = new Dictionary<long, List<long>>();

    /// <summary>
    /// Both warranty arrays have five entries, so any index from 0 to 4 is valid in either.
    /// </summary>
    public int[] WarrantyMonths = { 1, 6, 12, 24, 36 };
    public string[] WarrantyTerms = { "Parts only", "Parts and service", "Service only", "Shipping parts and service", "First month parts and service here; after is depot only" };

    private int TotalSeededLoanUnits;

    public HashSet<string> HashPartWarehouseNames = new HashSet<string>();
    /// <summary>
    /// This total starts at 1, while the other totals start at 0.
    /// </summary>
    private int TotalSeededPartWarehouses = 1;

    public HashSet<string> HashPartNames = new HashSet<string>();

    private int TotalSeededParts;

    public HashSet<string> HashPartAssemblyNames = new HashSet<string>();
    private int TotalSeededPartAssemblies;

    private int TotalSeededPurchaseOrders;
    private int TotalSeededWorkOrders;
    private int TotalSeededQuotes;
    private int TotalSeededPMs;

    /// <summary>
    /// The array has 29 entries, so valid indexes run from 0 to 28.
    /// </summary>
    private string[] TagSet = { "red", "orange", "yellow", "green", "blue", "indigo", "violet", "brown", "black", "white", "silver", "gold", "fuchsia", "jade", "mauve", "purple", "quince", "xanthic", "zebra", "zone0", "zone1", "zone2", "zone3", "zone4", "zone5", "zone6", "zone7", "zone8", "zone9" };

    /// <summary>
    /// Both fields start at -1, a value that no zero-based list index can equal.
    /// </summary>
    private int lastUnitIndex = -1;
    private long lastCustomer = -1;

    public Seeder() { Fake = new Faker("en"); }

}
