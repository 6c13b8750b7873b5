namespace AyaNova.Models

//This is to prevent for example defining several lat/lng pairs in the same object and not knowing which is which, it's also
//safeguards against typos and gives strong typing to get correct results
{
    /// <summary>
    /// Records compare by value, so equal fields mean equal addresses. Latitude and Longitude may
    /// be null.
    /// </summary>
    public record AddressRecord(string Name, string Address, string City, string Region, string Country, string AddressPostal, decimal? Latitude, decimal? Longitude) { };
    public record PostalAddressRecord(string Name, string PostAddress, string PostCity, string PostRegion, string PostCountry, string PostCode) { };
}
