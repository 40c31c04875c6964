/*
 * Blazor page code for creating or editing a cache definition: a SQL query on a database
 * connection, a table name and a list of column types. OnInitializedAsync lets only tenant admins
 * in, loads the database connections, and Fill loads an existing cache when CacheId is in the
 * route. OnAfterRenderAsync then copies the loaded query into the Monaco editor once the editor is
 * on the page. GenerateReport runs the editor's query with a 10-row limit and rebuilds the column
 * list from the first row. Save needs that column list, so a new cache must be run before it can
 * be saved.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Bridatec.Common;
using Bridatec.Common.ServiceResult;
using Bridatec.Data;
using Bridatec.Data.Enums;
using Bridatec.Data.ReportDal;
using Bridatec.Data.ViewModels;
using Bridatec.Pages.Components;
using Bridatec.Resources;
using Bridatec.Services;
using Bridatec.Utils;
using Bridatec.Utils.Identity;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Bridatec.Pages.Settings.Caching
{
	[Authorize]
	[Route("/caching/add")]
	[Route("/caching/add/{CacheId:guid?}")] 
	public partial class Add
	{
		[Parameter]
		public Guid? CacheId { get; set; }

		[Inject]
		private IStringLocalizer<App> A { get; set; }
		[Inject]
		private IStringLocalizer<Bridatec.Resources.Pages.Settings.Caching> L { get; set; }
		[Inject]
		private NavigationManager NavigationManager { get; set; }
		[Inject]
		private IIdentityHandler IdentityHandler { get; set; }
		[Inject]
		private IConnectionService ConnectionService { get; set; }
		[Inject]
		private IToastService ToastService { get; set; }
		[Inject]
		private IQueryService QueryService { get; set; }
		[Inject]
		private ICachingService CachingService { get; set; }
		[Inject]
		private IJSRuntime JSRuntime { get; set; }
		private CacheViewModel _selectedCache = new CacheViewModel();
		private List<ConnectionViewModel> ConnectionList { get; set; } = new List<ConnectionViewModel>();
		private Table _table;
		private bool _isEditorLoaded;
		private bool _isLoading = false;
		private BlazorMonaco.Editor.StandaloneCodeEditor _monacoEditor;
		protected override async Task OnInitializedAsync()
		{
			// Anyone else gets a full-page redirect to the root, and the return skips loading
			// connections and the cache.
			if (!IdentityHandler.IsHaveAFeature(Constants.IsTenantAdmin, true.ToString()))
			{
				NavigationManager.NavigateTo("/", true);
				return;
			}

			ConnectionList = await ConnectionService.GetList(Enums.ConnectionSourceType.Database.Id);
			await Fill();
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (!_isEditorLoaded)
			{
				if (_monacoEditor != null)
				{
					// The component reference can be set before the element named sql-editor is
					// present, so a JS helper checks first; if it is absent, the latch stays false
					// and a later render tries again.
					bool isEditorExists = await JSRuntime.InvokeAsync<bool>("checkIsElementExists", "sql-editor");
					if (isEditorExists)
					{
						_isEditorLoaded = true; 
						// A new cache has no query, so the editor gets an empty string.
						await _monacoEditor.SetValue(_selectedCache.Query ?? string.Empty);
					}
				}
			}
		}

		private BlazorMonaco.Editor.StandaloneEditorConstructionOptions EditorConstructionOptions(BlazorMonaco.Editor.StandaloneCodeEditor editor)
		{
			return new BlazorMonaco.Editor.StandaloneEditorConstructionOptions
			{
				AutomaticLayout = true,
				Language = "sql",
				LineHeight = 16,
				FontSize = 12,
				CodeLens = true,
				LineNumbers = "off",
				Folding = false,
				FixedOverflowWidgets = true,
				ScrollBeyondLastLine = false,
				Suggest = new BlazorMonaco.Editor.SuggestOptions(),
				Minimap = new BlazorMonaco.Editor.EditorMinimapOptions { Enabled = false }
			};
		}

		private async Task FormatSql()
		{
			if (_monacoEditor != null)
			{
				var originalSql = await _monacoEditor.GetValue();
				// The editor text goes to a page-level formatSql function, and the returned text
				// replaces the editor contents.
				var formattedSql = await JSRuntime.InvokeAsync<string>("formatSql", originalSql);
				await _monacoEditor.SetValue(formattedSql);
			}
		}

		private async Task Fill()
		{
			if (!CacheId.HasValue)
			{
				_selectedCache = new CacheViewModel();
				return;
			}

			var query = await CachingService.Get(CacheId.Value);
			_selectedCache = query;
			// OnAfterRenderAsync puts the query into the editor once the editor exists.
			_isEditorLoaded = false;
		}

		private async Task Save()
		{
			// The editor text always overwrites the model's query, so unsaved edits in the editor
			// are what get saved.
			_selectedCache.Query = await _monacoEditor.GetValue();
			if (!_selectedCache.Query.HasValue())
			{
				ToastService.ShowError(L["ErrorMessage"]);
				return;
			}
			// Table names need at least one character and may hold only letters, digits,
			// underscore, dot and hyphen.
			Regex myRegex = new Regex(@"^[a-zA-Z0-9_.-]+$");
			// A null table name is tested as empty and fails; "sales.daily-2" passes, "sales
			// daily" fails on the space.
			if (!myRegex.IsMatch(_selectedCache.TableName ?? string.Empty))
			{
				ToastService.ShowError(L["TableNameErrorMessage"]);
				return;
			}
			// The column list is filled only by FillDataset, so at least one query run with rows
			// is needed unless the loaded cache already has columns.
			if (_selectedCache.Dataset == null || _selectedCache.Dataset.Count == 0)
			{
				ToastService.ShowError(L["DatasetErrorMessage"]);
				return;
			}
			ServiceResult<bool> serviceResult = await CachingService.Save(_selectedCache);
			// Any status other than Accepted keeps the user on the page and shows the service's
			// message.
			if (serviceResult.Status == ServiceResultStatusEnum.Accepted)
			{
				NavigationManager.NavigateTo("/caching/list", true);
				return;
			}
			ToastService.ShowError(serviceResult.Message);
		}

		private async Task GenerateReport(bool loadTable = false)
		{
			_selectedCache.Query = await _monacoEditor.GetValue();
			if (!_selectedCache.Query.HasValue() || !_selectedCache.ConnectionId.HasValue)
			{
				ToastService.ShowError(L["RunQueryErrorMessage"]);
				return;
			}

			// The UI is blocked during the query; a failed query shows its error and is unblocked
			// too.
			await JSRuntime.InvokeVoidAsync("BlockUI.block");
			_isLoading = true;

			// Only a 10-row sample is fetched; it serves both the preview table and the column
			// inference.
			var limit = new Limit
			{
				IsHaveLimit = true,
				LimitSize = 10
			};
			try
			{
				var response = await QueryService.RunQuery(_selectedCache.ConnectionId.Value, _selectedCache.Query, limit);

				if (loadTable)
				{
					// The preview table is filled only when asked, but the columns are rebuilt on
					// every successful run.
					_table.Load(response, "MM/dd/yyyy");
				}
				FillDataset(response);
			}
			catch (Exception ex)
			{
				ToastService.ShowError(ex.Message);
			}

			// These steps run after both success and a caught error, so the UI is always
			// unblocked.
			_isLoading = false;
			await JSRuntime.InvokeVoidAsync("BlockUI.unblock");
			StateHasChanged();
		}

		/// <summary>
		/// Column names and types come from the first row only; an empty result leaves the existing
		/// columns unchanged. A null value gives type object, so a first row {Id: 5, Name: null}
		/// yields Int32 and Object.
		/// </summary>
		private void FillDataset(List<ExpandoObject> data)
		{
			IDictionary<string, object> first = data.FirstOrDefault();
			if (first != null)
			{
				_selectedCache.Dataset.Clear();
				foreach (var key in first.Keys)
				{
					var type = first[key] != null ? first[key].GetType() : typeof(object);
					_selectedCache.Dataset.Add(new Data.Pocos.DuckDBColumn
					{
						COLUMN_NAME = key,
						DATA_TYPE = type.DataTypeToDuckDBType(),
						DATA_TYPE_CSHARP = type.Name
					});
				}
			}
		}
	}
}
