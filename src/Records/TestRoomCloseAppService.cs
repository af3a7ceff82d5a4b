/*
 * Provides standard create, read, update, delete and paged-list operations for TestRoomClose
 * entities through ABP's CrudAppService, using one DTO type for both create and update.
 */
using System;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.TestRoom.Records
{
    public class TestRoomCloseAppService : CrudAppService<
        TestRoomClose,
        TestRoomCloseDto,
        Guid,
        PagedAndSortedResultRequestDto,
        CreateUpdateTestRoomCloseDto,
        CreateUpdateTestRoomCloseDto>, ITestRoomCloseAppService
    {
        private readonly ITestRoomCloseRepository _repository;
        public TestRoomCloseAppService(ITestRoomCloseRepository repository) : base(repository)
        {
            _repository = repository;
        }
    }
}
