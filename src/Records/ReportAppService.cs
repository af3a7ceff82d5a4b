/*
 * Counts three kinds of test records through their repositories. GetTodayCountAsync counts each
 * kind from local midnight onward. GetCountReportListAsync builds one entry per day, from the same
 * date last month through today, with three counts per day. When the caller lacks a kind's
 * ViewAlert permission, only that kind's qualified records are counted. Each count runs as its own
 * database query, awaited one after another.
 */
using AutoMapper;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalvotia.Ics.TestRoom.Records
{
	public class ReportAppService : TestRoomAppService, IReportAppService
	{
		private readonly IYRecordRepository _yRecordRepository;
		private readonly IWRecordRepository _wRecordRepository;
		private readonly IKRecordRepository _kRecordRepository;

		public ReportAppService(
			IYRecordRepository yRecordRepository,
			IWRecordRepository wRecordRepository,
			IKRecordRepository kRecordRepository)
		{
			_yRecordRepository = yRecordRepository;
			_wRecordRepository = wRecordRepository;
			_kRecordRepository = kRecordRepository;
		}

		public virtual async Task<TestRoomReportCountDto> GetTodayCountAsync()
		{
			// DateTime.Today is local midnight with no time part, so each count includes every
			// record stamped from midnight onward, including any stamped later than now.
			var today = DateTime.Today;
			var res = new TestRoomReportCountDto();
			var yQuery = await _yRecordRepository.GetQueryableAsync();
			res.YRecord = await _yRecordRepository.AsyncExecuter.CountAsync(yQuery.Where(x => x.TestTime >= today));
			var wQuery = await _wRecordRepository.GetQueryableAsync();
			res.WRecord = await _wRecordRepository.AsyncExecuter.CountAsync(wQuery.Where(x => x.RecordTime >= today));
			var kQuery = await _kRecordRepository.GetQueryableAsync();
			res.KRecord = await _kRecordRepository.AsyncExecuter.CountAsync(kQuery.Where(x => x.RecordTime >= today));
			return res;
		}

		public virtual async Task<List<RecordCountReportDto>> GetCountReportListAsync()
		{
			// The range is half-open. For example, if today is 15 March in a non-leap year, it
			// runs from 15 February up to, but not including, 16 March, which gives 29 daily
			// entries with today as the last.
			var beginTime = DateTime.Today.AddMonths(-1);
			var endTime = DateTime.Today.AddDays(1);
			var yQuery = await _yRecordRepository.GetQueryableAsync();
			var wQuery = await _wRecordRepository.GetQueryableAsync();
			var kQuery = await _kRecordRepository.GetQueryableAsync();
			// These filters are added to the base queries once, before the loop, so every daily
			// count for that kind only includes qualified records.
			if (!await AuthorizationService.IsGrantedAsync("TestRoom.YRecord.ViewAlert"))
			{
				yQuery = yQuery.Where(x => x.IsQualified == true);
			}
			if (!await AuthorizationService.IsGrantedAsync("TestRoom.WRecord.ViewAlert"))
			{
				wQuery = wQuery.Where(x => x.State == WRecordState.Qualified);
			}
			if (!await AuthorizationService.IsGrantedAsync("TestRoom.KRecord.ViewAlert"))
			{
				kQuery = kQuery.Where(x => x.State == KRecordState.合格);
			}
			var res = new List<RecordCountReportDto>();
			var tempTime = beginTime;
			// Each pass issues three count queries in sequence, one per record kind, so a month's
			// report makes roughly ninety database calls.
			while (tempTime < endTime)
			{
				var item = new RecordCountReportDto();
				item.Day = tempTime;
				// The closure captures tempTime itself, not a copy. Each count is awaited before
				// tempTime advances, so every query runs with the current day's bounds [day,
				// day+1).
				item.YCount = await _yRecordRepository.AsyncExecuter.CountAsync(yQuery.Where(x => x.TestTime >= tempTime && x.TestTime < tempTime.AddDays(1)));
				item.WCount = await _wRecordRepository.AsyncExecuter.CountAsync(wQuery.Where(x => x.RecordTime >= tempTime && x.RecordTime < tempTime.AddDays(1)));
				item.KCount = await _kRecordRepository.AsyncExecuter.CountAsync(kQuery.Where(x => x.RecordTime >= tempTime && x.RecordTime < tempTime.AddDays(1)));
				res.Add(item);
				tempTime = tempTime.AddDays(1);
			}
			return res;
		}
	}
}
