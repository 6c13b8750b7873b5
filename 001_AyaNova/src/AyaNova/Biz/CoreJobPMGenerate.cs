using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz;


/// <summary>
/// Turns each active PM whose generate date has passed into a work order for its next service
/// date, then moves the PM on by its repeat interval (skipping excluded week days) and sets the
/// next generate date that far before it. A PM past its stop date is made inactive. A work order
/// that can't be created raises PMGenerationFailed and the PM is tried again next run.
/// Runs at most once every five minutes, one work order per PM per run.
/// </summary>
internal static class CoreJobPMGenerate
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreJobPMGenerate");
	internal static DateTime lastRun = DateTime.MinValue;
	static TimeSpan RUN_EVERY_INTERVAL = new TimeSpan(0, 5, 0);
	public async static Task DoWorkAsync()
	{
		if ((DateTime.UtcNow - lastRun) < RUN_EVERY_INTERVAL)
			return;
		lastRun = DateTime.UtcNow;
		List<long> due;
		using (var ct = ServiceProviderProvider.DBContext)
		{
			var now = DateTime.UtcNow;
			due = await ct.PM.AsNoTracking().Where(z => z.Active == true && z.GenerateDate < now).OrderBy(z => z.GenerateDate).Select(z => z.Id).ToListAsync();
		}
		if (due.Count > 0) log.LogDebug($"{due.Count} PM's due for generation");
		foreach (var id in due)
		{
			if (!PMBiz.KeepOnWorking(log)) return;
			try
			{
				await GenerateAsync(id);
			}
			catch (Exception ex)
			{
				log.LogError(ex, $"PM id {id} generation failed");
				await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.PMGenerationFailed, $"PM id {id} work order generation failed", "PM", ex);
			}
		}
	}//DoWorkAsync

	/// <summary>
	/// Generates one work order from the PM (unless it is already past its stop date) and
	/// schedules the PM's next one. Returns the new work order's id, or null.
	/// </summary>
	internal static async Task<long?> GenerateAsync(long pmId)
	{
		using var ct = ServiceProviderProvider.DBContext;
		var pm = await ct.PM.AsNoTracking().AsSplitQuery()
			.Include(z => z.Items).ThenInclude(z => z.Expenses)
			.Include(z => z.Items).ThenInclude(z => z.Labors)
			.Include(z => z.Items).ThenInclude(z => z.Loans)
			.Include(z => z.Items).ThenInclude(z => z.Parts)
			.Include(z => z.Items).ThenInclude(z => z.ScheduledUsers)
			.Include(z => z.Items).ThenInclude(z => z.Tasks)
			.Include(z => z.Items).ThenInclude(z => z.Travels)
			.Include(z => z.Items).ThenInclude(z => z.Units)
			.Include(z => z.Items).ThenInclude(z => z.OutsideServices)
			.SingleOrDefaultAsync(z => z.Id == pmId);
		if (pm == null) return null;

		if (pm.StopGeneratingDate != null && pm.NextServiceDate > pm.StopGeneratingDate)
		{
			await ct.Database.ExecuteSqlInterpolatedAsync($"update apm set active = false where id = {pm.Id}");
			return null;
		}

		//the next dates first: a PM whose units can't be worked out gets no work order
		var next = NextServiceDate(pm.NextServiceDate, pm.RepeatUnit, pm.RepeatInterval, pm.ExcludeDaysOfWeek);
		var generate = AddUnits(next, pm.GenerateBeforeUnit, -pm.GenerateBeforeInterval);
		var wo = new WorkOrder();
		CopyGraph(pm, wo);
		wo.FromPMId = pm.Id;
		wo.ServiceDate = pm.NextServiceDate;
		wo.CreatedDate = DateTime.UtcNow;
		if (!pm.CopyWiki) wo.Wiki = null;
		if (pm.CopyAttachments) wo.GenCopyAttachmentsFrom = new AyaTypeId(AyaType.PM, pm.Id);
		//scheduled users move to the day being serviced, keeping their time of day and length
		var dayShift = pm.NextServiceDate.Date;
		foreach (var su in wo.Items.SelectMany(z => z.ScheduledUsers))
		{
			su.IsPMGenerated = true;
			if (su.StartDate != null)
			{
				var shift = dayShift - su.StartDate.Value.Date;
				su.StartDate = su.StartDate + shift;
				if (su.StopDate != null) su.StopDate = su.StopDate + shift;
			}
		}

		var biz = new WorkOrderBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin, UserType.Service);
		var created = await biz.WorkOrderCreateAsync(wo);
		if (created == null)
		{
			var msg = $"PM {pm.Serial}: work order for {pm.NextServiceDate:u} could not be created: {biz.GetErrorsAsString()}";
			log.LogError(msg);
			await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.PMGenerationFailed, msg, pm.Serial.ToString());
			return null;
		}

		//no repeat interval means it can't repeat, and past the stop date it must not
		bool active = pm.RepeatInterval > 0 && (pm.StopGeneratingDate == null || next <= pm.StopGeneratingDate);
		await ct.Database.ExecuteSqlInterpolatedAsync($"update apm set nextservicedate = {next}, generatedate = {generate}, active = {active} where id = {pm.Id}");
		log.LogDebug($"PM {pm.Serial} generated work order id {created.Id}, next service {next:u}");
		return created.Id;
	}

	/// <summary>
	/// The service date one repeat interval later, moved forward day by day off excluded days.
	/// </summary>
	internal static DateTime NextServiceDate(DateTime current, PMTimeUnit unit, int interval, AyaDaysOfWeek exclude)
	{
		var d = AddUnits(current, unit, interval);
		for (int i = 0; i < 7 && IsExcluded(d, exclude); i++)
			d = d.AddDays(1);
		return d;
	}

	internal static bool IsExcluded(DateTime d, AyaDaysOfWeek exclude)
	{
		var flag = d.DayOfWeek == DayOfWeek.Sunday ? AyaDaysOfWeek.Sunday : (AyaDaysOfWeek)(1 << ((int)d.DayOfWeek - 1));
		return (exclude & flag) != 0;
	}

	internal static DateTime AddUnits(DateTime d, PMTimeUnit unit, int count)
	{
		switch (unit)
		{
			case PMTimeUnit.Minutes: return d.AddMinutes(count);
			case PMTimeUnit.Hours: return d.AddHours(count);
			case PMTimeUnit.Days: return d.AddDays(count);
			case PMTimeUnit.Months: return d.AddMonths(count);
			case PMTimeUnit.Years: return d.AddYears(count);
			default: throw new ArgumentOutOfRangeException(nameof(unit), $"PM time unit {unit} is not supported");
		}
	}

	static readonly HashSet<string> NotCopied = new HashSet<string> { "Id", "Concurrency", "Serial", "AyaType" };

	/// <summary>
	/// Copies the PM side of a graph to the work order side by property name: plain values and tag
	/// lists, then each child list into a list of the target's own item type.
	/// </summary>
	internal static void CopyGraph(object source, object target)
	{
		var targetProps = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToDictionary(p => p.Name);
		foreach (var sp in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
		{
			if (NotCopied.Contains(sp.Name) || !sp.CanRead || !targetProps.TryGetValue(sp.Name, out var tp)) continue;
			var t = sp.PropertyType;
			if (t.IsValueType || t == typeof(string) || t == typeof(List<string>))
			{
				if (tp.PropertyType != t) continue;
				var v = sp.GetValue(source);
				tp.SetValue(target, t == typeof(List<string>) && v != null ? new List<string>((List<string>)v) : v);
			}
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && tp.PropertyType.IsGenericType && tp.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
			{
				var itemType = tp.PropertyType.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(tp.PropertyType);
				if (sp.GetValue(source) is IEnumerable items)
					foreach (var item in items)
					{
						var copy = Activator.CreateInstance(itemType);
						CopyGraph(item, copy);
						list.Add(copy);
					}
				tp.SetValue(target, list);
			}
		}
	}

}//eo core job
