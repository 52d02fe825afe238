/*
 * Supplies the company and branch ids that query filters match rows against.
 */
namespace Calravex.BranchAuth.EntityFrameworkCore;

public interface IBranchTenantDbContext
{
    int TenantCompanyId { get; }
    int TenantBranchId { get; }
}
