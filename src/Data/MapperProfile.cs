/*
 * Registers AutoMapper maps between the data entities and their view models, mostly in both
 * directions, all inside the profile's constructor. Display names and descriptions are picked per
 * call by comparing the current thread culture's name with Constants.Culture_TR, falling back to
 * the English field otherwise. Several entity members hold JSON text: maps toward view models
 * deserialize them into typed objects in AfterMap, and maps back serialize them again. Members
 * marked Ignore are left untouched on the destination, so those members come through the mapping
 * unchanged.
 */
using AutoMapper;
using Bridatec.Common;
using Bridatec.Data.Enums;
using Bridatec.Data.Models;
using Bridatec.Data.Pocos;
using Bridatec.Data.ViewModels;
using Bridatec.Utils;
using Bridatec.Utils.Components;
using System.Text.Json;

namespace Bridatec.Data;

public class MapperProfile : Profile
{
    /// <summary>
    /// AutoMapper reads these registrations when the profile is added to a mapper configuration, so
    /// every map used elsewhere must be declared here.
    /// </summary>
    public MapperProfile()
    {
        CreateMap<User, UserViewModel>();
        CreateMap<User, StandartDropdownViewModel>()
            .ForMember(x => x.Name, opt => opt.MapFrom(p => p.NameSurname));

        // The comparison is an exact string match on the culture name, so any culture whose name
        // differs from the constant even by region gets the English display name.
        CreateMap<AIModel, AIModelViewModel>()
            .ForMember(x => x.AIConnectionSourceCodeDisplayName, opt => opt.MapFrom(p => System.Globalization.CultureInfo.CurrentCulture.Name == Constants.Culture_TR ? p.AIConnectionSourceCode.DisplayName_TR : p.AIConnectionSourceCode.DisplayName_EN));

        // Ignoring the templates collection means mapping a view model onto a tracked entity keeps
        // the entity's existing templates.
        CreateMap<AIModelViewModel, AIModel>()
            .ForMember(x => x.AIModelSourceSpesificTemplates, opt => opt.Ignore());

        CreateMap<AIModel, StandartDropdownViewModel>();
        CreateMap<AIModelSourceSpesificTemplate, AIModelSourceSpesificTemplateViewModel>();
        CreateMap<AIModelSourceSpesificTemplateViewModel, AIModelSourceSpesificTemplate>();

        // InstallScripts is ignored by the member mapping because the entity stores it as JSON
        // text while the view model holds an InstallScripts object. AfterMap fills it in.
        CreateMap<Report, ReportViewModel>()
            .ForMember(x => x.InstallScripts, opt => opt.Ignore())
            .ForMember(x => x.LastGeneratedByUserName, opt => opt.MapFrom(p => p.LastGeneratedByUser.NameSurname))
            .ForMember(x => x.AIReport, opt => opt.MapFrom(p => p.AIReport))
            // A deleted tag is kept inactive and no longer shows on the report.
            .ForMember(x => x.Tags, opt => opt.MapFrom(p => p.Tags.Where(t => t.IsActive)))
            .AfterMap((src, dest) => {
                // The id lists are built from every tag and user, so TagIds still contains
                // inactive tags that the Tags member above filters out.
                dest.UserIds = src.Users.Select(x => (Guid?)x.Id).ToList();
                dest.TagIds = src.Tags.Select(x => (Guid?)x.Id).ToList();

                // When HasValue() is false, dest.InstallScripts keeps whatever the ignored member
                // left on the destination.
                if (src.InstallScripts.HasValue())
                {
                    dest.InstallScripts = JsonSerializer.Deserialize<InstallScripts>(src.InstallScripts);
                }

            });

        CreateMap<Code, CodeViewModel>()
            .ForMember(p => p.DisplayName, opt => opt.MapFrom(p => System.Globalization.CultureInfo.CurrentCulture.Name == Constants.Culture_TR ? p.DisplayName_TR : p.DisplayName_EN))
            .ForMember(p => p.Description, opt => opt.MapFrom(p => System.Globalization.CultureInfo.CurrentCulture.Name == Constants.Culture_TR ? p.Description_TR : p.Description_EN));

        CreateMap<Code, StandartDropdownViewModel>()
            .ForMember(p => p.Name, opt => opt.MapFrom(p => System.Globalization.CultureInfo.CurrentCulture.Name == Constants.Culture_TR ? p.DisplayName_TR : p.DisplayName_EN));

        CreateMap<TagViewModel, Tag>();
        CreateMap<Tag, TagViewModel>();


        // Child collections and related reports are ignored so mapping onto an existing Report
        // never replaces its navigation data.
        CreateMap<ReportViewModel, Report>()
            .ForMember(x => x.ReportParameters, opt => opt.Ignore())
            .ForMember(x => x.EmailReport, opt => opt.Ignore())
            .ForMember(x => x.DashboardReport, opt => opt.Ignore())
            .ForMember(x => x.AIReport, opt => opt.Ignore())
            .ForMember(x => x.Tags, opt => opt.Ignore())
            .ForMember(x => x.Users, opt => opt.Ignore())
            .ForMember(x => x.InstallScripts, opt => opt.Ignore())
            .AfterMap((src, dest) =>
            {
                // Serialization runs unconditionally, so a null InstallScripts is stored as the
                // JSON literal null rather than as a null column.
                dest.InstallScripts = JsonSerializer.Serialize(src.InstallScripts);
            });

        CreateMap<QuickReportViewModel, ReportViewModel>();

        CreateMap<DashboardReportViewModel, DashboardReport>()
            .ForMember(x => x.DashboardSections, opt => opt.Ignore());
        CreateMap<DashboardReport, DashboardReportViewModel>();

        CreateMap<EmailReportViewModel, EmailReport>();
        CreateMap<EmailReport, EmailReportViewModel>();

        // Selected tables and views are stored as JSON text with default serializer options. A
        // null list becomes the text null.
        CreateMap<AIReportViewModel, AIReport>()
            .ForMember(x => x.Tables, opt => opt.MapFrom(p => JsonSerializer.Serialize(p.SelectedTables, new JsonSerializerOptions()).ToString()))
            .ForMember(x => x.Views, opt => opt.MapFrom(p => JsonSerializer.Serialize(p.SelectedViews, new JsonSerializerOptions()).ToString()));

        CreateMap<AIReport, AIReportViewModel>()
            .ForMember(x => x.AIModelName, opt => opt.MapFrom(p => p.AIModel.Name))
            .ForMember(x => x.AIConnectionName, opt => opt.MapFrom(p => p.AIConnection.Name))
            .ForMember(x => x.DataConnectionName, opt => opt.MapFrom(p => p.DataConnection.Name))
            .ForMember(x => x.ReportName, opt => opt.MapFrom(p => p.Report.Name));

        CreateMap<DashboardSection, DashboardSectionViewModel>()
            .ForMember(x => x.ReportComponentTypeCodeDisplayName, opt => opt.MapFrom(p => System.Globalization.CultureInfo.CurrentCulture.Name == Constants.Culture_TR ? p.ReportComponentTypeCode.DisplayName_TR : p.ReportComponentTypeCode.DisplayName_EN))
            .ForMember(x => x.ReportComponentTypeCodeValueAsString, opt => opt.MapFrom(p => p.ReportComponentTypeCode.ValueAsString))
            .ForMember(x => x.ConnectionName, opt => opt.MapFrom(p => p.Connection.Name));

        CreateMap<DashboardSectionViewModel, DashboardSection>();

        // Param holds JSON whose shape depends on the parameter type. Only the property matching
        // ParameterTypeCodeId is filled, and a blank Param leaves it unset.
        CreateMap<ReportParameter, ReportParameterViewModel>()
             .ForMember(x => x.ParameterTypeCodeDisplayName, opt => opt.MapFrom(p => System.Globalization.CultureInfo.CurrentCulture.Name == Constants.Culture_TR ? p.ParameterTypeCode.DisplayName_TR : p.ParameterTypeCode.DisplayName_EN))
             .AfterMap((src, dest) =>
             {
                 // The type ids are compared in a fixed order and at most one branch runs. For
                 // example, a Dropdown parameter with a non-blank Param only fills ParamDropdown.
                 if (src.ParameterTypeCodeId == Enums.Enums.ReportParameterType.Date.Id && !string.IsNullOrWhiteSpace(src.Param))
                     dest.ParamDate = JsonSerializer.Deserialize<ReportParameterDate>(src.Param);

                 else if (src.ParameterTypeCodeId == Enums.Enums.ReportParameterType.Dropdown.Id && !string.IsNullOrWhiteSpace(src.Param))
                     dest.ParamDropdown = JsonSerializer.Deserialize<List<ReportParameterDropdown>>(src.Param);

                 else if (src.ParameterTypeCodeId == Enums.Enums.ReportParameterType.DropdownQuery.Id && !string.IsNullOrWhiteSpace(src.Param))
                     dest.ParamDropdownQuery = JsonSerializer.Deserialize<ReportParameterDropdownQuery>(src.Param);

                 else if (src.ParameterTypeCodeId == Enums.Enums.ReportParameterType.Autocomplete.Id && !string.IsNullOrWhiteSpace(src.Param))
                     dest.ParamDropdownAutocomplete = JsonSerializer.Deserialize<ReportParameterDropdownAutocomplete>(src.Param);

                 else if (src.ParameterTypeCodeId == Enums.Enums.ReportParameterType.Checkbox.Id && !src.IsNullable)
                     dest.ValueAsBoolean = false;
             });

        // The reverse map writes Param only for the four JSON-backed types. For any other type,
        // such as Checkbox, Param is not touched in AfterMap. A null typed value serializes to the
        // text null.
        CreateMap<ReportParameterViewModel, ReportParameter>()
            .AfterMap((src, dest) =>
            {
                if (src.ParameterTypeCodeId == Enums.Enums.ReportParameterType.Date.Id)
                    dest.Param = JsonSerializer.Serialize(src.ParamDate);
                else if (src.ParameterTypeCodeId == Enums.Enums.ReportParameterType.Dropdown.Id)
                    dest.Param = JsonSerializer.Serialize(src.ParamDropdown);
                else if (src.ParameterTypeCodeId == Enums.Enums.ReportParameterType.DropdownQuery.Id)
                    dest.Param = JsonSerializer.Serialize(src.ParamDropdownQuery);
                else if (src.ParameterTypeCodeId == Enums.Enums.ReportParameterType.Autocomplete.Id)
                    dest.Param = JsonSerializer.Serialize(src.ParamDropdownAutocomplete);
            });



        CreateMap<UserDefinedReport, UserDefinedReportViewModel>();
        CreateMap<UserDefinedReport, StandartDropdownViewModel>();
        CreateMap<UserDefinedReportViewModel, UserDefinedReport>()
            .AfterMap((src, dest) =>
            {
                // ReportDesign is only rewritten when a DynamicQuery is present. Otherwise it
                // keeps the value the member mapping gave it.
                if (src.DynamicQuery != null)
                {
                    var jsonOptions = new JsonSerializerOptions();
                    // The custom converter is added to a fresh options instance on each call, so
                    // only this serialization uses it.
                    jsonOptions.Converters.Add(new CustomJsonConverterForType());
                    dest.ReportDesign = JsonSerializer.Serialize(src.DynamicQuery,jsonOptions);
                }

            });



        // Source details are flattened from the ConnectionSourceCode row. Its integer value serves
        // as DefaultPort and its string and Guid values are copied as well.
        CreateMap<Connection, ConnectionViewModel>()
            .ForMember(x => x.ConnectionSourceValueAsGuid, opt => opt.MapFrom(p => p.ConnectionSourceCode.ValueAsGuid))
            .ForMember(x => x.ConnectionSourceDisplayName, opt => opt.MapFrom(p => System.Globalization.CultureInfo.CurrentCulture.Name == Constants.Culture_TR ? p.ConnectionSourceCode.DisplayName_TR : p.ConnectionSourceCode.DisplayName_EN))
            .ForMember(x => x.ConnectionSourceStringValue, opt => opt.MapFrom(p => p.ConnectionSourceCode.ValueAsString))
            .ForMember(x => x.DefaultPort, opt => opt.MapFrom(p => p.ConnectionSourceCode.ValueAsInt))
            .ForMember(x => x.ConnectionSourceTypeCodeDisplayName, opt => opt.MapFrom(p => System.Globalization.CultureInfo.CurrentCulture.Name == Constants.Culture_TR ? p.ConnectionSourceTypeCode.DisplayName_TR : p.ConnectionSourceTypeCode.DisplayName_EN))
            .ForMember(x => x.ConnectionModel, opt => opt.Ignore());

        // The accepted terms version is set only while AcceptTermsOfUse is true and is cleared to
        // null when it is false.
        CreateMap<ConnectionViewModel, Connection>()
            .ForMember(x => x.AcceptedTermsOfUseVersion, opt => opt.MapFrom(p => p.AcceptTermsOfUse ? "1.0.0" : null))
            .ForMember(x => x.TermsOfUseAcceptDate, opt => opt.MapFrom(p => p.AcceptTermsOfUse && !p.TermsOfUseAcceptDate.HasValue ? DateTime.Now : p.AcceptTermsOfUse && p.TermsOfUseAcceptDate.HasValue ? p.TermsOfUseAcceptDate.Value : (DateTime?)null))
            .ForMember(x => x.ConnectionModel, opt => opt.Ignore());

        // Lets a user be mapped directly into a mail recipient using the full name and email.
        CreateMap<User, EmailAddress>()
            .ForMember(x => x.Name, opt => opt.MapFrom(p => p.NameSurname))
            .ForMember(x => x.Email, opt => opt.MapFrom(p => p.Email));

        CreateMap<UserParameter, UserParameterViewModel>();
        CreateMap<UserParameterViewModel, UserParameter>();
        CreateMap<UserParameterUser, UserParameterUserViewModel>();
        CreateMap<UserParameterUserViewModel, UserParameterUser>();


        CreateMap<TenantSettings, TenantSettingsViewModel>();
        CreateMap<TenantSettingsViewModel, TenantSettings>();

        CreateMap<MailSettings, MailSettingsViewModel>()
            .AfterMap((src, dest) =>
            {
                // A MailSettings with no stored template yields a new empty EmailTemplate, so the
                // view model's Template is never null after this map.
                dest.Template = src.EmailTemplate.HasValue() ? JsonSerializer.Deserialize<EmailTemplate>(src.EmailTemplate) : new EmailTemplate();
            });
        
        CreateMap<MailSettingsViewModel, MailSettings>()
            .AfterMap((src, dest) =>
            {
                // The template is serialized on every save, including when it is null.
                dest.EmailTemplate = JsonSerializer.Serialize(src.Template);
            });


        CreateMap<QueryModel, QueryModelViewModel>();
        CreateMap<QueryModelViewModel, QueryModel>();

        // This self-map copies a section view model without its grid and pivot members. They keep
        // the destination's values, which are the type's defaults on a new object.
        CreateMap<DashboardSectionViewModel, DashboardSectionViewModel>()
            .ForMember(x => x.GridClientside, opt => opt.Ignore())
            .ForMember(x => x.GridServerside, opt => opt.Ignore())
            .ForMember(x => x.Pivot, opt => opt.Ignore());

        // Dataset is stored as JSON describing DuckDB columns. It is ignored by the member mapping
        // and rebuilt in AfterMap.
        CreateMap<Cache, CacheViewModel>()
            .ForMember(x => x.Dataset, opt => opt.Ignore())
            .ForMember(x => x.ConnectionName, opt => opt.MapFrom(p => p.Connection.Name))
            .AfterMap((src, dest) =>
            {
                // A missing dataset becomes an empty list, so callers can enumerate it without a
                // null check.
                dest.Dataset = src.Dataset.HasValue() ? JsonSerializer.Deserialize<List<DuckDBColumn>>(src.Dataset) : new List<DuckDBColumn>();
            });

        CreateMap<CacheViewModel, Cache>()
            .ForMember(x => x.Dataset, opt => opt.Ignore())
            .AfterMap((src, dest) =>
            {
                // The column list is serialized back on every save, so an empty list is stored as
                // an empty JSON array.
                dest.Dataset = JsonSerializer.Serialize(src.Dataset);
            });
    }

}
