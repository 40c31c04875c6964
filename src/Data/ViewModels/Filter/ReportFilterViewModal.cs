/*
 * Carries the values used to filter a report list: optional name, connection, tag and data serve
 * type ids, plus OnlyFavorites, an int that defaults to 0.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Bridatec.Data.Models;
using System;

namespace Bridatec.Data.ViewModels.Filter
{
    public class ReportFilterViewModal
    {
        public string Name { get; set; }
        public Guid? ConnectionId { get; set; }
        public Guid? TagId { get; set; }
        public int OnlyFavorites { get; set; } = 0;

        public Guid? DataServeTypeCodeId { get; set; }
    }
}
