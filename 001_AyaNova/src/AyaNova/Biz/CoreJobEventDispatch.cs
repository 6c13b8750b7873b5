using System;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace AyaNova.Biz;


/// <summary>
/// Reads the business events that WorkOrderBiz queues on ServerBootConfig.AYANOVA_EVENT_DISPATCH_CHANNEL
/// (work order part requests and scheduled users) and turns them into notify events, as the other work
/// order item handlers do in place: labelled with the work order's serial and tags, then the standard
/// object events; a scheduled user also gets the ScheduledOnWorkorder events of his own subscriptions.
/// </summary>
internal static class CoreJobEventDispatch
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreJobEventDispatch");

	public async static Task DoWorkAsync()
	{
		while (ServerBootConfig.AYANOVA_EVENT_DISPATCH_CHANNEL.Reader.TryRead(out var item))
		{
			try
			{
				await DispatchAsync(item);
			}
			catch (Exception ex)
			{
				log.LogError(ex, $"Event dispatch failed for {item.ayaType} {item.objectId} {item.ayaEvent}");
			}
		}
	}

	internal static async Task DispatchAsync(ServerEventDispatchItem item)
	{
		var type = typeof(NotifyEvent).Assembly.GetType("AyaNova.Models." + item.objectType, true);
		var obj = (ICoreBizObjectModel)JsonConvert.DeserializeObject(item.jsonObject, type);
		using AyContext ct = ServiceProviderProvider.DBContext;
		long itemId = obj is WorkOrderItemScheduledUser su ? su.WorkOrderItemId : ((WorkOrderItemPartRequest)obj).WorkOrderItemId;
		var wid = await WorkOrderBiz.GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, itemId, ct);
		var wo = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
		if (wo != null)
		{
			obj.Name = wo.Serial.ToString();
			obj.Tags = wo.Tags;
		}
		await NotifyEventHelper.ProcessStandardObjectEvents(item.ayaEvent, obj, ct);

		if (obj is not WorkOrderItemScheduledUser s || s.UserId == null)
			return;
		await NotifyEventHelper.ClearPriorEventsForObject(ct, s.AyaType, s.Id, NotifyEventType.ScheduledOnWorkorderImminent);
		if (item.ayaEvent == AyaEvent.Deleted)
			return;
		var subs = await ct.NotifySubscription.AsNoTracking().Where(z => z.UserId == s.UserId && (z.EventType == NotifyEventType.ScheduledOnWorkorder || z.EventType == NotifyEventType.ScheduledOnWorkorderImminent)).ToListAsync();
		foreach (var sub in subs)
		{
			if (!NotifyEventHelper.ObjectHasAllSubscriptionTags(s.Tags, sub.Tags)) continue;
			//scheduled: once, when the schedule is made
			if (sub.EventType == NotifyEventType.ScheduledOnWorkorder && item.ayaEvent != AyaEvent.Created) continue;
			//imminent: due at the start date less the subscription's advance notice
			if (sub.EventType == NotifyEventType.ScheduledOnWorkorderImminent && (s.StartDate == null || s.StartDate < DateTime.UtcNow)) continue;
			var n = new NotifyEvent { EventType = sub.EventType, UserId = sub.UserId, AyaType = s.AyaType, ObjectId = s.Id, NotifySubscriptionId = sub.Id, Name = s.Name ?? string.Empty };
			if (sub.EventType == NotifyEventType.ScheduledOnWorkorderImminent) n.EventDate = s.StartDate.Value;
			await ct.NotifyEvent.AddAsync(n);
		}
		await ct.SaveChangesAsync();
	}
}//eo core job
