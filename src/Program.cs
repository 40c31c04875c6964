/*
 * Builds and starts the web host. It configures Serilog and settings, and registers Blazor Server,
 * Razor Pages, controllers, Identity with cookie sign-in, a PostgreSQL context factory, the
 * application services and Hangfire with in-memory storage. After the build, one scope initializes
 * the database, the first tenant and the scheduled jobs before any request is served. The pipeline
 * serves static and shared files, applies request localization, runs the IP filter and error
 * handler, then routing, session and authentication. Finally it maps controllers, pages and the
 * Blazor hub, with _Host as the fallback.
 */
using System.Globalization;
using Bridatec.Common;
using Bridatec.Common.Fingerprint;
using Bridatec.Data;
using Bridatec.Data.Models;
using Bridatec.Data.Pocos;
using Bridatec.Data.ReportDal;
using Bridatec.Services;
using Bridatec.Services.BackgroundJobs;
using Bridatec.Services.Integrations;
using Bridatec.Services.BackgroundJobs.Jobs;
using Bridatec.Stubs;
using FluentValidation;
using Hangfire;
using Bridatec.Utils;
using Bridatec.Utils.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Radzen;
using Microsoft.Extensions.FileProviders;
using Serilog;

var builder = WebApplication.CreateBuilder(args);
// Serves the packages' static files (_framework, _content) when run from the build output in any environment.
builder.WebHost.UseStaticWebAssets();

// The logger reads its settings from configuration and also writes to the console. UseSerilog
// routes the host's logging to it.
Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(builder.Configuration).WriteTo.Console().CreateLogger();
builder.Host.UseSerilog();

builder.Services.Configure<AppSettings>(builder.Configuration.GetSection("AppSettings"));
// A bound copy is read now for values needed while building the pipeline. A missing section gives
// defaults, so DefaultCulture can be empty and fall back below.
var appSettings = builder.Configuration.GetSection("AppSettings").Get<AppSettings>() ?? new AppSettings();

builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
builder.Services.AddControllers();
builder.Services.AddRadzenComponents();
builder.Services.AddMemoryCache();
builder.Services.AddHttpContextAccessor();
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();

builder.Services.AddLocalization();
builder.Services.AddSingleton<IStringLocalizerFactory, BridatecLocalizerFactory>();

// A factory instead of a scoped context. Services such as AIReportService create a short-lived
// context through it for each unit of work.
builder.Services.AddDbContextFactory<ApplicationDbContext>(options => options.UseNpgsql(builder.Configuration.GetConnectionString("DefaultConnection")));
builder.Services.AddAutoMapper(cfg => cfg.AddProfile<MapperProfile>());
builder.Services.AddScoped<IApplicationDbContextInitializer, ApplicationDbContextInitializer>();

// Sign-in. The password policy asks no more than the Users form's validator: six characters.
builder.Services.AddIdentity<User, IdentityRole<Guid>>(options =>
    {
        options.Password.RequiredLength = 6;
        options.Password.RequireDigit = false;
        options.Password.RequireLowercase = false;
        options.Password.RequireUppercase = false;
        options.Password.RequireNonAlphanumeric = false;
        // With RequireUniqueEmail off, several accounts may share one e-mail address.
        options.User.RequireUniqueEmail = false;
    })
    .AddEntityFrameworkStores<ApplicationDbContext>()
    .AddDefaultTokenProviders()
    .AddDefaultUI()
    .AddSignInManager<BridatecSignInManager>()
    .AddClaimsPrincipalFactory<BridatecClaimsPrincipalFactory>();
builder.Services.ConfigureApplicationCookie(options =>
{
    options.LoginPath = "/Identity/Account/Login";
    options.LogoutPath = "/Identity/Account/Logout";
    options.AccessDeniedPath = "/Identity/Account/AccessDenied";
    // The cookie is marked Secure only when the request itself came over HTTPS.
    options.Cookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
});
// AdminOnly requires the IsTenantAdmin claim with the value "True", the text of true.ToString().
// AIReportService checks the same claim and value.
builder.Services.AddAuthorization(options => options.AddPolicy("AdminOnly", policy => policy.RequireClaim(Constants.IsTenantAdmin, true.ToString())));
builder.Services.Configure<FirstTenantSettings>(builder.Configuration.GetSection("FirstTenant"));
builder.Services.AddScoped<FirstTenantInitializer>();
builder.Services.AddScoped<IIdentityHandler, IdentityHandler>();

// Every validator in the assembly that holds MapperProfile is registered, each as transient.
builder.Services.AddValidatorsFromAssemblyContaining<MapperProfile>(ServiceLifetime.Transient);

// Singletons are shared for the whole application. Scoped services get one instance per request or
// Blazor circuit.
builder.Services.AddSingleton<IFingerprintGenerator, FingerprintGenerator>();
builder.Services.AddScoped<ILicenseHandler, LicenseHandler>();
builder.Services.AddScoped<ISaasService, SaasService>();
builder.Services.AddSingleton<IBridatecLogger, BridatecLogger>();
builder.Services.AddSingleton<ICultureHandler, CultureHandler>();
builder.Services.AddSingleton<ICodelistService, CodelistService>();
builder.Services.AddScoped<IWidgetService, WidgetService>();
builder.Services.AddScoped<IToastService, ToastService>();
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<IConnectionService, ConnectionService>();
builder.Services.AddScoped<IQueryService, QueryService>();
builder.Services.AddScoped<ReportDataAccess>();
builder.Services.AddScoped<IReportService, ReportService>();
builder.Services.AddScoped<IEmailReportService, EmailReportService>();
builder.Services.AddScoped<ISetupService, SetupService>();
builder.Services.AddScoped<ICachingService, CachingService>();
builder.Services.AddScoped<IDashboardService, DashboardService>();
builder.Services.AddScoped<IAIReportService, AIReportService>();
builder.Services.AddScoped<PromptGenerator>();
// The AIProviders section supplies the OpenAI and Google AI base URLs that AIReportService uses.
builder.Services.Configure<AIProviderSettings>(builder.Configuration.GetSection("AIProviders"));
builder.Services.AddScoped<IShareJob, ShareJob>();
builder.Services.AddScoped<ICleanShareFolderJob, CleanShareFolderJob>();
builder.Services.AddScoped<ICheckSaasLicenseJob, CheckSaasLicenseJob>();
builder.Services.AddScoped<IInitializeScheduledJobs, InitializeScheduledJobs>();
builder.Services.AddScoped<DatabaseReader>();
builder.Services.AddScoped<ITagService, TagService>();
builder.Services.AddScoped<ISettingsService, SettingsService>();
builder.Services.AddScoped<IReportParameterService, ReportParameterService>();
builder.Services.AddScoped<IUserDefinedReportService, UserDefinedReportService>();
builder.Services.AddScoped<IEmailSender, EmailSender>();

// Background jobs, in memory: the recurring ones are registered again at each start.
builder.Services.AddHangfire(configuration => configuration
    .UseSimpleAssemblyNameTypeSerializer()
    .UseRecommendedSerializerSettings()
    .UseInMemoryStorage());
// Runs the job server inside this process, reading the same in-memory storage.
builder.Services.AddHangfireServer();

var app = builder.Build();

// Startup work runs in its own scope so scoped services can be resolved outside a request. The
// database is initialized before the first tenant, and the job client is resolved before Init
// schedules jobs.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<IApplicationDbContextInitializer>().Initialize();
    await scope.ServiceProvider.GetRequiredService<FirstTenantInitializer>().Initialize();
    // Resolving the job client sets the job storage that the static Hangfire API uses.
    scope.ServiceProvider.GetRequiredService<IBackgroundJobClient>();
    scope.ServiceProvider.GetRequiredService<IInitializeScheduledJobs>().Init();
}

// Uploaded images, and the shared workbooks that ShareJob writes beside the program.
Directory.CreateDirectory(Path.Combine(app.Environment.WebRootPath, "upload"));
// Kept as a full path because the PhysicalFileProvider for /share below needs an absolute root.
// This folder sits under the program's base directory, which can differ from the web root used for
// upload.
var shareFolder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "wwwroot", "share")).FullName;

// Only en-US and Constants.Culture_TR are accepted, so a request for any other culture falls back
// to the default.
var supportedCultures = new[] { new CultureInfo("en-US"), new CultureInfo(Constants.Culture_TR) };
app.UseStaticFiles();
// Serves files from the share folder under the /share URL, alongside the regular web root.
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(shareFolder), RequestPath = "/share" });
app.UseRequestLocalization(new RequestLocalizationOptions
{
    DefaultRequestCulture = new RequestCulture(string.IsNullOrWhiteSpace(appSettings.DefaultCulture) ? "en-US" : appSettings.DefaultCulture),
    SupportedCultures = supportedCultures,
    SupportedUICultures = supportedCultures
});
// Static files that exist are answered before this point, so the IP filter and error handler see
// only the remaining requests.
app.UseMiddleware<IPFilter>();
app.UseMiddleware<ErrorHandler>("/");
app.UseRouting();
app.UseSession();
// Authentication must run before authorization so the user's claims are known when policies such
// as AdminOnly are checked.
app.UseAuthentication();
app.UseAuthorization();

app.MapControllers();
app.MapControllerRoute("default", "{controller}/{action}/{id?}");
app.MapRazorPages();
app.MapBlazorHub();
// Any path not matched by controllers or pages renders _Host, where the Blazor router takes over.
app.MapFallbackToPage("/_Host");

app.Run();

public partial class Program
{
}
