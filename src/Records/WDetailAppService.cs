/*
 * Gives read-only access to WDetail rows, guarding single and list reads with the TestRoom.WRecord
 * policy, and adds an unpaged list of one record's details ordered by Index.
 */
using AutoMapper;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalvotia.Ics.TestRoom.Records
{
	public class WDetailAppService : ReadOnlyAppService<WDetail, WDetailDto, Guid, PagedAndSortedResultRequestDto>,
		IWDetailAppService
	{
		private readonly IWDetailRepository _repository;

		/// <summary>
		/// Both reads reuse the parent record's permission, so anyone allowed to see W records can
		/// also see their details.
		/// </summary>
		protected override string GetPolicyName { get; set; } = "TestRoom.WRecord";
		protected override string GetListPolicyName { get; set; } = "TestRoom.WRecord";

		public WDetailAppService(IWDetailRepository repository) : base(repository)
		{
			_repository = repository;
		}

		public virtual async Task<List<WDetailDto>> GetAllListAsync(Guid recordId)
		{
			// This method bypasses the base class's list endpoint, so it checks the list policy
			// itself before touching the repository.
			await CheckGetListPolicyAsync();
			var query = await _repository.GetQueryableAsync();
			query = query.Where(x => x.RecordId == recordId)
				.OrderBy(x => x.Index);
			// All matching rows are loaded without paging; a record with no details yields an
			// empty list.
			var entities = await AsyncExecuter.ToListAsync(query);
			return await MapToGetListOutputDtosAsync(entities);
		}
	}
}
