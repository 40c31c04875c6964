/*
 * Sets up keys for three many-to-many link tables as they are created: a composite primary key
 * over both id columns, and a cascading foreign key from each id to its parent table. Each method
 * takes the builder that CreateTable passes in. The helpers at the bottom turn column names into
 * the lambda expressions the builder expects, using reflection on TColumns.
 */
#nullable disable

using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Bridatec.Migrations;

public partial class init : Migration
{
    private static void ReportTagsConstraints<TColumns>(CreateTableBuilder<TColumns> table)
    {
        // The composite key lets each report–tag pair appear only once.
        table.PrimaryKey("PK_ReportTags", Key<TColumns>("ReportsId", "TagsId"));

        // With cascade, deleting a Report or Tag row also deletes its ReportTags rows, so no link
        // points at a missing parent.
        table.ForeignKey(
            name: "FK_ReportTags_Report_ReportsId",
            column: Column<TColumns>("ReportsId"),
            principalTable: "Report",
            principalColumn: "Id",
            onDelete: ReferentialAction.Cascade);

        table.ForeignKey(
            name: "FK_ReportTags_Tag_TagsId",
            column: Column<TColumns>("TagsId"),
            principalTable: "Tag",
            principalColumn: "Id",
            onDelete: ReferentialAction.Cascade);
    }

    private static void UserGroupReportsConstraints<TColumns>(CreateTableBuilder<TColumns> table)
    {
        table.PrimaryKey("PK_UserGroupReports", Key<TColumns>("ReportsId", "UserGroupsId"));

        table.ForeignKey(
            name: "FK_UserGroupReports_Group_UserGroupsId",
            column: Column<TColumns>("UserGroupsId"),
            principalTable: "Group",
            principalColumn: "Id",
            onDelete: ReferentialAction.Cascade);

        table.ForeignKey(
            name: "FK_UserGroupReports_Report_ReportsId",
            column: Column<TColumns>("ReportsId"),
            principalTable: "Report",
            principalColumn: "Id",
            onDelete: ReferentialAction.Cascade);
    }

    private static void UserReportsConstraints<TColumns>(CreateTableBuilder<TColumns> table)
    {
        table.PrimaryKey("PK_UserReports", Key<TColumns>("ReportsId", "UsersId"));

        table.ForeignKey(
            name: "FK_UserReports_AspNetUsers_UsersId",
            column: Column<TColumns>("UsersId"),
            principalTable: "AspNetUsers",
            principalColumn: "Id",
            onDelete: ReferentialAction.Cascade);

        table.ForeignKey(
            name: "FK_UserReports_Report_ReportsId",
            column: Column<TColumns>("ReportsId"),
            principalTable: "Report",
            principalColumn: "Id",
            onDelete: ReferentialAction.Cascade);
    }

    /// <summary>
    /// Builds x =&gt; x.name, the expression ForeignKey needs to pick a single column, without
    /// naming TColumns in source.
    /// </summary>
    private static Expression<Func<TColumns, object>> Column<TColumns>(string name)
    {
        var x = Expression.Parameter(typeof(TColumns), "x");
        return Expression.Lambda<Func<TColumns, object>>(Expression.Property(x, name), x);
    }

    /// <summary>
    /// Builds an expression shaped like x =&gt; new { x.ReportsId, x.TagsId }, which PrimaryKey
    /// reads as the ordered list of key columns.
    /// </summary>
    private static Expression<Func<TColumns, object>> Key<TColumns>(params string[] names)
    {
        var x = Expression.Parameter(typeof(TColumns), "x");
        var properties = names.Select(n => typeof(TColumns).GetProperty(n)).ToArray();
        // GetConstructor matches by parameter types in order. So TColumns needs a constructor
        // taking exactly these property types, in this order.
        var body = Expression.New(
            typeof(TColumns).GetConstructor(properties.Select(p => p.PropertyType).ToArray()),
            properties.Select(p => Expression.Property(x, p)),
            properties);
        return Expression.Lambda<Func<TColumns, object>>(body, x);
    }
}
