using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Allevik.FrameWorkCore.EFEx;
using Microsoft.EntityFrameworkCore;

namespace Allevik.Example.Models
{
    /// <summary>
    /// The example's database (MariaDB): its connection string is ConnectionStrings "DemoDb" of appsettings.json.
    /// </summary>
    public class DemoDb : AllevikDbContext
    {
        protected override DeploymentType DeploymentType => DeploymentType.Global;

        public virtual DbSet<DemoItem> DemoItems { get; set; }
    }

    [Table("DEMO_ITEM")]
    public class DemoItem
    {
        [Key]
        public int ID { get; set; }
        [MaxLength(50)]
        public string NAME { get; set; }
        public int QTY { get; set; }
    }
}
