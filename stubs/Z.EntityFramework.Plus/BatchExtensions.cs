// Stand-in for the NuGet package Z.EntityFramework.Plus.EF6, which the registry here does not serve.
// It offers only the two batch methods this program calls. Unlike the package, which writes one
// set-based statement, it loads the entities the query returns into the query's own context and
// updates or deletes them through EF.
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Z.EntityFramework.Plus
{
    public static class BatchExtensions
    {
        /// <summary>
        /// Applies the member assignments of updateFactory (i => new T { a = ..., b = ... }) to
        /// every entity the query returns and saves them. Returns the number of entities.
        /// </summary>
        public static async Task<int> UpdateAsync<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory)
            where T : class
        {
            var init = updateFactory.Body as MemberInitExpression
                       ?? throw new ArgumentException("Očekuje se izraz oblika i => new T { ... }.", nameof(updateFactory));

            var assignments = init.Bindings.Cast<MemberAssignment>()
                .Select(b => new
                {
                    Property = (PropertyInfo)b.Member,
                    Value = Expression.Lambda<Func<T, object>>(
                        Expression.Convert(b.Expression, typeof(object)), updateFactory.Parameters).Compile()
                })
                .ToList();

            var context = GetContext(query);
            var entities = await query.ToListAsync();
            foreach (var entity in entities)
            {
                foreach (var a in assignments)
                {
                    a.Property.SetValue(entity, a.Value(entity));
                }
            }

            await context.SaveChangesAsync();
            return entities.Count;
        }

        /// <summary>
        /// Deletes every entity the query returns. Returns the number of entities.
        /// </summary>
        public static async Task<int> DeleteAsync<T>(this IQueryable<T> query) where T : class
        {
            var context = GetContext(query);
            var entities = await query.ToListAsync();
            foreach (var entity in entities)
            {
                context.DeleteObject(entity);
            }

            await context.SaveChangesAsync();
            return entities.Count;
        }

        /// <summary>
        /// The ObjectContext behind a query made from a DbContext's DbSet.
        /// </summary>
        private static ObjectContext GetContext<T>(IQueryable<T> query)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var internalQuery = query.GetType().GetProperty("InternalQuery", flags)?.GetValue(query)
                                ?? throw new ArgumentException("Upit ne potiče iz Entity Framework konteksta.", nameof(query));
            var objectQuery = (ObjectQuery)internalQuery.GetType().GetProperty("ObjectQuery", flags).GetValue(internalQuery);
            return objectQuery.Context;
        }
    }
}
