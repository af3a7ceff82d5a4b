// Stand-in for the maker's MessageNumber module (not served here): the toolbar badge contributor
// contract, and the host side that asks every registered contributor (GET api/app/message-number).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.MessageNumber
{
    public class MessageNumberDomainSharedModule : AbpModule
    {
    }
}

namespace Zalvotia.Ics.MessageNumber.Toolbars
{
    public class MessageNumberInfo
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
    }

    public interface IMessageNumberAppServiceContributor
    {
        Task<MessageNumberInfo> GetInfoAsync();
    }

    public class MessageNumberAppService : ApplicationService
    {
        private readonly IEnumerable<IMessageNumberAppServiceContributor> _contributors;

        public MessageNumberAppService(IEnumerable<IMessageNumberAppServiceContributor> contributors)
        {
            _contributors = contributors;
        }

        /// <summary>Every contributor's info; those that answer null are left out.</summary>
        public virtual async Task<List<MessageNumberInfo>> GetListAsync()
        {
            var infos = new List<MessageNumberInfo>();
            foreach (var contributor in _contributors)
            {
                infos.Add(await contributor.GetInfoAsync());
            }
            return infos.Where(info => info != null).ToList();
        }
    }
}
