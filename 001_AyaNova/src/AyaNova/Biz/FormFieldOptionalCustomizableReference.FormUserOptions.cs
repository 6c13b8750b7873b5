using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz;

public static partial class FormFieldOptionalCustomizableReference
{
    /// <summary>
    /// Keeps only the digits of the name and prefixes "c", so "Custom12" becomes "c12" and "c03"
    /// becomes "c3". A name with no digits leaves an empty string, which Convert.ToInt32 rejects
    /// with a FormatException.
    /// </summary>
    public static string TranslateLTCustomFieldToInternalCustomFieldName(string lTCustomFieldName)
    {
        int newNumber = Convert.ToInt32(Regex.Replace(lTCustomFieldName, "[^0-9]", ""));
        return $"c{newNumber}";

    }

}


public class FormField
{
    //Client side key for displaying this in the field list
    public string FieldKey { get; set; }
    //The CLR model property
    public string ModelProperty { get; set; }
    //The lang key in the client language resource file
    private string tKey;
    /// <summary>
    /// Setting TKey also fills FieldKey when it is still null, so FieldKey defaults to the
    /// translation key; set FieldKey first if the two must differ.
    /// </summary>
    public string TKey { get { return tKey; } set { tKey = value; if (FieldKey is null) { FieldKey = value; } } }
    //The Lang key in the client language file that applies to the 'section' that this control will be in i.e. "address" or "cost"
    public string TKeySection { get; set; }
    //Show this control in the hideable list 
    public bool Hideable { get; set; }
    //Show this control in the required list 
    public bool Requireable { get; set; }

    //TRUE if this is a custom field
    public bool IsCustomField { get; set; }



    /// <summary>
    /// Fields start out hideable and requireable and not custom; callers only need to switch off
    /// what a field cannot allow.
    /// </summary>
    public FormField()
    {
        Hideable = true;
        Requireable = true;
        IsCustomField = false;
    }

}

internal class FormUserOptionsBiz : BizObject
{
    /// <summary>
    /// All state comes from the caller; ct and the user identity are used by every query below.
    /// </summary>
    internal FormUserOptionsBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
    {
        ct = dbcontext;
        UserId = currentUserId;
        UserTranslationId = userTranslationId;
        CurrentUserRoles = UserRoles;
        BizType = AyaType.FormUserOptions;
    }
    internal static FormUserOptionsBiz GetBiz(AyContext ct, HttpContext httpContext = null)
    {
        // Without an HTTP context the object acts as user 1 with BizAdmin roles and the default
        // translation.
        if (httpContext != null) return new FormUserOptionsBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
        else return new FormUserOptionsBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
    }
    internal async Task<bool> ExistsAsync(long id)
    {
        return await ct.FormUserOptions.AnyAsync(z => z.Id == id);
    }


    /// <summary>
    /// Upsert is delete-then-insert per form key and user, so any id sent by the client is not
    /// kept. The user id is always forced to the current user, so one user can never write
    /// another's options.
    /// </summary>
    internal async Task<FormUserOptions> UpsertAsync(FormUserOptions newObject)
    {
        newObject.UserId = UserId;
        if (HasErrors) return null;
        await DeleteAsync(newObject.FormKey);
        newObject.Options = JsonUtil.CompactJson(newObject.Options);
        await ct.FormUserOptions.AddAsync(newObject);
        await ct.SaveChangesAsync();
        return newObject;
    }

    /// <summary>
    /// SingleOrDefault throws if more than one row shares a form key and user; the
    /// delete-then-insert in UpsertAsync keeps that pair to one row.
    /// </summary>
    internal async Task<FormUserOptions> GetAsync(string formKey)
    {
        FormUserOptions ret = await ct.FormUserOptions.AsNoTracking().SingleOrDefaultAsync(m => m.FormKey == formKey && m.UserId == UserId);
        return ret;
    }

    /// <summary>
    /// A missing row counts as success, which lets UpsertAsync call this without checking first.
    /// </summary>
    internal async Task<bool> DeleteAsync(string formKey)
    {
        FormUserOptions ret = await GetAsync(formKey);
        if (ret == null) return true;//not exists so no need
        if (HasErrors) return false;
        ct.FormUserOptions.Remove(ret);
        await ct.SaveChangesAsync();
        return true;
    }



}//eoc
