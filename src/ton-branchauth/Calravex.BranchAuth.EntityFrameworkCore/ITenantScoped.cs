/*
 * Entities implementing this are restricted to the context's current company and branch.
 */
namespace Calravex.BranchAuth.EntityFrameworkCore;

public interface ITenantScoped
{
    int CompanyId { get; }
    int BranchId { get; }
}
