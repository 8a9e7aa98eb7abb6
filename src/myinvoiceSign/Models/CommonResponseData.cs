using solneVo.Models;
using System.Collections.Generic;

namespace myinvoiceSign.Models
{
    /// <summary>
    /// The JSON reply of a batch pull: {"data":[{"id":…,"data":"&lt;base64&gt;"}]}.
    /// </summary>
    public class CommonResponseData
    {
        public List<ItemData> Data { get; set; }
    }
}
