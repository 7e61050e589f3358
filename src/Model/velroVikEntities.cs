/*
 * EF6 code-first context whose DbSet properties list the mapped tables, each named after its
 * class. Its static constructor sets a null initializer, so EF neither creates nor checks the
 * database. OnModelCreating drops pluralization, then finds the DbSet entity types by reflection
 * and ignores every other type in the assembly that inherits from one of them.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;

namespace Model
{
    /// <summary>
    /// 数据库上下文（code first，表名与类名相同）
    /// </summary>
    public class velroVikEntities : DbContext
    {
        static velroVikEntities()
        {
            // 表由脚本建好，不由 EF 创建或检查
            Database.SetInitializer<velroVikEntities>(null);
        }

        /// <summary>
        /// With the "name=" form, EF takes only the config connection string of that name and
        /// throws if there is none.
        /// </summary>
        public velroVikEntities()
            : base("name=velroVikEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF would pluralize the table names, so Sys_Role would be looked up as
            // Sys_Roles.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // 列表查询的结果类（如 AdminResult : Sys_Admin）不是表，不作子类映射
            var tables = GetType().GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p => p.PropertyType.GetGenericArguments()[0]).ToList();
            // For example, footPrint.FootPrintResult inherits AD_Records and has no DbSet, so it
            // is ignored; the DbSet types themselves fail the first test and stay mapped.
            modelBuilder.Ignore(GetType().Assembly.GetTypes().Where(t => !tables.Contains(t) && tables.Any(e => e.IsAssignableFrom(t))));
        }

        public DbSet<User_Users> User_Users { get; set; }
        public DbSet<User_Rela> User_Rela { get; set; }
        public DbSet<User_Share> User_Share { get; set; }
        public DbSet<User_InOutDetail> User_InOutDetail { get; set; }
        public DbSet<User_With> User_With { get; set; }
        public DbSet<Shop_Shop> Shop_Shop { get; set; }
        public DbSet<Shop_InOutDetail> Shop_InOutDetail { get; set; }
        public DbSet<Shop_Fans> Shop_Fans { get; set; }
        public DbSet<Shop_AD> Shop_AD { get; set; }
        public DbSet<AD_Type> AD_Type { get; set; }
        public DbSet<AD_Records> AD_Records { get; set; }
        public DbSet<AD_RechargePlan> AD_RechargePlan { get; set; }
        public DbSet<Sys_Admin> Sys_Admin { get; set; }
        public DbSet<Sys_Role> Sys_Role { get; set; }
        public DbSet<Sys_Menu> Sys_Menu { get; set; }
        public DbSet<Sys_Permission> Sys_Permission { get; set; }
        public DbSet<Sys_OperLog> Sys_OperLog { get; set; }
        public DbSet<Sys_BaseSet> Sys_BaseSet { get; set; }
        public DbSet<Sys_RechargePlan> Sys_RechargePlan { get; set; }
    }
}
