/*
 * Gives full create, read, update and delete on WRule in the same way as the KRule service, under
 * TestRoom.WRule permissions, and adds a lookup of one rule by exact name.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.TestRoom.Rules.Dtos;
using System;
using System.Linq;
using System.Threading.Tasks;
namespace Zalvotia.Ics.TestRoom.Rules;

public class WRuleAppService : CrudAppService<
    WRule,
    WRuleDto, Guid,
    PagedAndSortedResultRequestDto,//索引，搜寻用
    CreateUpdateWRuleDto,
    CreateUpdateWRuleDto>,
    IWRuleAppService
{
    private readonly IWRuleRepository _repository;

    protected override string GetPolicyName { get; set; } = "TestRoom.WRule";
    protected override string GetListPolicyName { get; set; } = "TestRoom.WRule";
    protected override string CreatePolicyName { get; set; } = "TestRoom.WRule.Create";
    protected override string UpdatePolicyName { get; set; } = "TestRoom.WRule.Update";
    protected override string DeletePolicyName { get; set; } = "TestRoom.WRule.Delete";

    public WRuleAppService(
        IWRuleRepository repository)
        : base(repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Takes the first rule whose Name equals name exactly; with duplicates the database decides
    /// which one comes first, and with no match null is passed to the mapper. FirstOrDefault runs
    /// the query synchronously, and the result goes through the same WRule to WRuleDto map as the
    /// inherited reads.
    /// </summary>
    public virtual async Task<WRuleDto> GetByNameAsync(string name)
    {
        var rule = (from x in await _repository.GetQueryableAsync()
                    where x.Name == name
                    select x)
            .FirstOrDefault();

        return await MapToGetOutputDtoAsync(rule);

    }
}
