/*
 * Gives full create, read, update and delete on KRule through ABP's CrudAppService, with
 * CreateUpdateKRuleDto used as both create and update input. Reads need TestRoom.KRule, and each
 * kind of write needs its own child permission.
 */
using System;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.TestRoom.Rules.Dtos;

namespace Zalvotia.Ics.TestRoom.Rules;

public class KRuleAppService : CrudAppService<
    KRule,
    KRuleDto, Guid,
    PagedAndSortedResultRequestDto,//索引，搜寻用
    CreateUpdateKRuleDto,
    CreateUpdateKRuleDto>,
    IKRuleAppService
{
    private readonly IKRuleRepository _repository;

    protected override string GetPolicyName { get; set; } = "TestRoom.KRule";
    protected override string GetListPolicyName { get; set; } = "TestRoom.KRule";
    /// <summary>
    /// Write permissions are separate children, so holding read access alone cannot change rules.
    /// </summary>
    protected override string CreatePolicyName { get; set; } = "TestRoom.KRule.Create";
    protected override string UpdatePolicyName { get; set; } = "TestRoom.KRule.Update";
    protected override string DeletePolicyName { get; set; } = "TestRoom.KRule.Delete";

    public KRuleAppService(
        IKRuleRepository repository)
        : base(repository)
    {
        _repository = repository;
    }
}
