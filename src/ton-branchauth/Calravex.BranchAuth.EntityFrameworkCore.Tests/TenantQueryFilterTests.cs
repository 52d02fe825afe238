/*
 * Tests expect ApplyBranchTenantFilters to limit tenant-scoped entities to the company and branch
 * of the context that builds the model. Three contexts for different tenants seed one shared
 * in-memory store. Each tenant adds an Order, a RushOrder and a Country. Fresh contexts then read
 * back and check which rows they see.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Calravex.BranchAuth.EntityFrameworkCore.Tests;

public class Order : ITenantScoped
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public int BranchId { get; set; }
}

public class RushOrder : Order { }

public class Country
{
    public int Id { get; set; }
}

public class ShopContext(string database, int company, int branch) : DbContext, IBranchTenantDbContext
{
    public int TenantCompanyId => company;
    public int TenantBranchId => branch;

    protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseInMemoryDatabase(database);

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Order>();
        modelBuilder.Entity<RushOrder>();
        modelBuilder.Entity<Country>();
        modelBuilder.ApplyBranchTenantFilters(this);
    }
}

public class TenantQueryFilterTests
{
    [Fact]
    public void EachContextSeesOnlyItsOwnCompanyAndBranch()
    {
        // A unique database name keeps this test's rows apart from other tests using the in-memory
        // provider.
        var db = Guid.NewGuid().ToString();
        foreach (var (company, branch) in new[] { (1, 1), (1, 2), (2, 1) })
        {
            using var seed = new ShopContext(db, company, branch);
            seed.AddRange(new Order { CompanyId = company, BranchId = branch },
                new RushOrder { CompanyId = company, BranchId = branch }, new Country());
            seed.SaveChanges();
        }

        using var first = new ShopContext(db, 1, 1);
        using var second = new ShopContext(db, 2, 1);
        // RushOrder derives from Order, so tenant (1,1) expects its Order and its RushOrder here.
        Assert.Equal(new[] { (1, 1), (1, 1) }, first.Set<Order>().AsEnumerable().Select(o => (o.CompanyId, o.BranchId)));
        Assert.Equal((2, 1), second.Set<RushOrder>().AsEnumerable().Select(o => (o.CompanyId, o.BranchId)).Single());
        // Country is not tenant-scoped, so all three seeded rows count.
        Assert.Equal(3, second.Set<Country>().Count());
    }

    [Fact]
    public void NullModelBuilderOrContextThrows()
    {
        using var context = new ShopContext("null", 1, 1);
        Assert.Throws<ArgumentNullException>(() => ((ModelBuilder)null!).ApplyBranchTenantFilters(context));
        // The explicit type argument is needed because a null argument cannot infer it.
        Assert.Throws<ArgumentNullException>(() => new ModelBuilder().ApplyBranchTenantFilters<ShopContext>(null!));
    }
}
