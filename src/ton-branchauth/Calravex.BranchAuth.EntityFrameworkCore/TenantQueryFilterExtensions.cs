/*
 * Adds an EF Core query filter to root entity types implementing ITenantScoped, so queries return
 * only rows whose CompanyId and BranchId equal the context's tenant ids. The filter reads those
 * ids through the passed context instance rather than copying their values.
 */
using System;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Calravex.BranchAuth.EntityFrameworkCore;

public static class TenantQueryFilterExtensions
{
    public static ModelBuilder ApplyBranchTenantFilters<TContext>(
        this ModelBuilder modelBuilder,
        TContext context)
        where TContext : DbContext, IBranchTenantDbContext
    {
        ArgumentNullException.ThrowIfNull(modelBuilder);
        ArgumentNullException.ThrowIfNull(context);

        // Casting to the interface lets the property lookup succeed even when TContext implements
        // the ids explicitly.
        Expression contextExpression = Expression.Constant(context, typeof(TContext));
        var tenantCompanyId = Expression.Property(
            Expression.Convert(contextExpression, typeof(IBranchTenantDbContext)),
            nameof(IBranchTenantDbContext.TenantCompanyId));
        var tenantBranchId = Expression.Property(
            Expression.Convert(contextExpression, typeof(IBranchTenantDbContext)),
            nameof(IBranchTenantDbContext.TenantBranchId));

        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            var clrType = entityType.ClrType;
            // EF Core allows query filters only on hierarchy roots, so derived types are skipped.
            if (entityType.BaseType is not null || !typeof(ITenantScoped).IsAssignableFrom(clrType))
                continue;

            var parameter = Expression.Parameter(clrType, "e");
            // Example: with tenant ids 3 and 7, a row with CompanyId 3 and BranchId 8 is excluded.
            var body = Expression.AndAlso(
                Expression.Equal(Expression.Property(parameter, nameof(ITenantScoped.CompanyId)), tenantCompanyId),
                Expression.Equal(Expression.Property(parameter, nameof(ITenantScoped.BranchId)), tenantBranchId));

            modelBuilder.Entity(clrType).HasQueryFilter(Expression.Lambda(body, parameter));
        }

        return modelBuilder;
    }
}
