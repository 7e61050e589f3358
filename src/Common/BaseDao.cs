/*
 * Generic Entity Framework data access for one entity type. Each instance owns its own context, so
 * entities it loads are tracked only there. Each bool-returning write saves at once and reports
 * true when at least one row changed. GetEntityByQuery turns the set simple properties of a sample
 * entity into an equality filter and returns the first match.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Model;

namespace Common
{
    /// <summary>
    /// 数据访问基类，每个实例有自己的数据上下文
    /// </summary>
    public class BaseDao<T> where T : class
    {
        private velroVikEntities db = new velroVikEntities();

        /// <summary>
        /// 新增，成功后实体的 id 为新 id
        /// </summary>
        public bool Insert(T entity)
        {
            db.Set<T>().Add(entity);
            return db.SaveChanges() > 0;
        }

        /// <summary>
        /// 修改（实体可来自别的上下文）
        /// </summary>
        public bool Update(T entity)
        {
            // Setting Modified attaches a detached entity and makes SaveChanges write every mapped
            // column; it throws if this context already tracks another entity with the same key.
            db.Entry(entity).State = EntityState.Modified;
            return db.SaveChanges() > 0;
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete(T entity)
        {
            // Remove throws on an untracked entity, so a detached one is attached first; only its
            // key has to be right for the delete.
            if (db.Entry(entity).State == EntityState.Detached)
            {
                db.Set<T>().Attach(entity);
            }
            db.Set<T>().Remove(entity);
            return db.SaveChanges() > 0;
        }

        /// <summary>
        /// 按 id 查询
        /// </summary>
        public T GetById(int id)
        {
            return db.Set<T>().Find(id);
        }

        /// <summary>
        /// 批量删除，ids 如 "1,2,3"
        /// </summary>
        public bool DeleteRange(string ids)
        {
            List<T> list = new List<T>();
            // Empty pieces are skipped, so "1,,2," finds 1 and 2; a non-numeric piece makes
            // Convert.ToInt32 throw a FormatException before anything is removed.
            foreach (string id in ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                T entity = db.Set<T>().Find(Convert.ToInt32(id.Trim()));
                // Unknown ids are skipped; if none match, SaveChanges changes nothing and the
                // method returns false.
                if (entity != null)
                {
                    list.Add(entity);
                }
            }
            db.Set<T>().RemoveRange(list);
            return db.SaveChanges() > 0;
        }

        /// <summary>
        /// 执行删除 SQL，返回影响行数
        /// </summary>
        public int DeleteRangeSql(string sql)
        {
            return db.Database.ExecuteSqlCommand(sql);
        }

        /// <summary>
        /// 按条件查询第一条：query 中已赋值的属性（非空、非默认值）作为相等条件
        /// </summary>
        public T GetEntityByQuery(T query)
        {
            ParameterExpression parameter = Expression.Parameter(typeof(T), "t");
            Expression where = null;
            foreach (PropertyInfo p in typeof(T).GetProperties())
            {
                Type type = p.PropertyType;
                Type baseType = Nullable.GetUnderlyingType(type) ?? type;
                // Only readable, non-indexed properties of primitive, string, decimal or DateTime
                // type, or their nullable forms, take part; navigation and other complex
                // properties are ignored.
                if (!p.CanRead || p.GetIndexParameters().Length > 0 || !(baseType.IsPrimitive || baseType == typeof(string) || baseType == typeof(decimal) || baseType == typeof(DateTime)))
                {
                    continue;
                }
                object value = p.GetValue(query, null);
                // A value equal to its type's default counts as unset, so 0, false or
                // DateTime.MinValue on a plain property adds no condition, while a nullable
                // property holding 0 and an empty string are still used. For example, id 0 with
                // typeName "A" filters on typeName only.
                if (value == null || (type.IsValueType && value.Equals(Activator.CreateInstance(type))))
                {
                    continue;
                }
                // The value is read from a holder field, as a lambda's captured variable would be,
                // so EF sends it as a parameter.
                Type holderType = typeof(QueryValue<>).MakeGenericType(type);
                object holder = Activator.CreateInstance(holderType, value);
                Expression equal = Expression.Equal(Expression.Property(parameter, p), Expression.Field(Expression.Constant(holder), "Value"));
                where = where == null ? equal : Expression.AndAlso(where, equal);
            }
            if (where == null)
            {
                // With no property set, the first row in whatever order the database returns is
                // given.
                return db.Set<T>().FirstOrDefault();
            }
            return db.Set<T>().FirstOrDefault(Expression.Lambda<Func<T, bool>>(where, parameter));
        }
    }

    /// <summary>
    /// GetEntityByQuery 的条件值
    /// </summary>
    internal class QueryValue<V>
    {
        public V Value;

        public QueryValue(V value)
        {
            Value = value;
        }
    }
}
