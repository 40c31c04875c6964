/*
 * Gathers report SQL and its options into a Query through a fluent builder, binds typed report
 * parameters, and rewrites the SQL for the target database with SqlKata. Each QueryBuilder With...
 * method changes the one Query it wraps and returns the builder, so calls chain. WithParameters
 * fills Params and also replaces {@name} placeholders in Sql, so the SQL has to be set before it
 * runs. Build rejects SQL that contains a restricted keyword as a whole word and returns that same
 * Query. Query.Get and GetWithPaging nest the SQL as a derived table named st, apply limit,
 * autocomplete, field selection, aggregation, filters and sorting, and write the bindings into
 * plain SQL text; GetWithPaging also returns a count statement.
 */
using FluentValidation;
using FluentValidation.Validators;
using Bridatec.Data.Enums;
using Bridatec.Data.Pocos;
using Bridatec.Data.ViewModels;
using SqlKata;
using SqlKata.Compilers;
using System.Text.RegularExpressions;
using static Dapper.SqlMapper;
using static Bridatec.Data.Enums.Enums;
namespace Bridatec.Data.ReportDal;

/// <summary>
/// Fluent builder whose methods all act on the single Query held in _query.
/// </summary>
public class QueryBuilder
{
    /// <summary>
    /// With the Query-taking constructor, this is the caller's own instance, so every builder call
    /// changes that object too.
    /// </summary>
    private Query _query;
    private readonly Regex _regex = new Regex(@"^[A-Za-z0-9 -]*$");
    /// <summary>
    /// Build matches these words against the whole SQL, ignoring case and only at word boundaries,
    /// so a column such as updated_at does not match update.
    /// </summary>
    private string[] _restrictedKeywords = new[] { "alter", "delete", "delete from", "drop", "kill", "sys","sysobjects","syscolumns","update", "modify", "alter", "truncate", "trigger", "function", "procedure", "kill", "job", "index", "add" };
    /// <summary>
    /// DatabaseId keeps its default here, so a compiler can only be chosen after it is set on the
    /// Query.
    /// </summary>
    public QueryBuilder(string sql)
    {
        _query = new Query();
        _query.Sql = sql;
    }

    public QueryBuilder(string sql, Guid databaseId)
    {
        _query = new Query();
        _query.Sql = sql;
        _query.DatabaseId = databaseId;
    }

    public QueryBuilder(Query query)
    {
        _query = query;
    }

    /// <summary>
    /// Null keeps the current list. Any other array replaces it entirely, and an empty array makes
    /// Build accept any SQL.
    /// </summary>
    public QueryBuilder WithRestrictedKeywords(string[] keywords)
    {
        if (keywords != null)
        {
            _restrictedKeywords = keywords;
        }
        return this;
    }

    public QueryBuilder WithPriorQuery(string priorSql)
    {
        _query.PriorSql = priorSql;
        return this;
    }

    /// <summary>
    /// Uses the Paging defaults: 30 items per page, page 1, and GetPagingData on.
    /// </summary>
    public QueryBuilder WithPaging()
    {
        _query.Paging = new Paging();
        return this;
    }

    /// <summary>
    /// Each WithPaging overload replaces the whole Paging object, so a NextPage set earlier is
    /// lost.
    /// </summary>
    public QueryBuilder WithPaging(int itemsPerPage)
    {
        _query.Paging = new Paging { ItemsPerPage = itemsPerPage };
        return this;
    }

    public QueryBuilder WithPaging(int itemsPerPage, int currentPage, bool getPagingData)
    {
        _query.Paging = new Paging { ItemsPerPage = itemsPerPage, CurrentPage = currentPage, GetPagingData = getPagingData };
        return this;
    }

    public QueryBuilder WithPaging(int itemsPerPage, int currentPage, bool getPagingData, bool gatherAll)
    {
        _query.Paging = new Paging { ItemsPerPage = itemsPerPage, CurrentPage = currentPage, GetPagingData = getPagingData, GatherAll = gatherAll };
        return this;
    }

    public QueryBuilder WithPaging(Paging paging)
    {
        _query.Paging = paging;
        return this;
    }

    public QueryBuilder WithOverhead(int overhead)
    {
        _query.Overhead = overhead;
        return this;
    }

    public QueryBuilder WithLimit(Limit limit)
    {
        _query.Limit = limit;
        return this;
    }

    public QueryBuilder WithAutocomplete(string filterfield, string param)
    {
        _query.Autocomplete = new Autocomplete
        {
            IsAutocomplete = true,
            FilterColumn = filterfield,
            Value = param
        };
        return this;
    }

    /// <summary>
    /// Does nothing until some WithPaging call has created Paging, so it must come after one.
    /// </summary>
    public QueryBuilder WithNextPage(int nextPage)
    {
        if (_query.Paging is not null)
        {
            _query.Paging.NextPage = nextPage;
        }

        return this;
    }

    public QueryBuilder WithDynamicQuery(DynamicQuery dynamicQuery)
    {
       _query.DynamicQuery = dynamicQuery;
        return this;
    }

    /// <summary>
    /// Null or empty input leaves Params as it is. Otherwise Params is replaced, and a repeated
    /// ProgrammaticName makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public QueryBuilder WithParameters(List<ReportParameterViewModel> parameters)
    {
        if (parameters is null || !parameters.Any())
        {
            return this;
        }
        _query.Params = new Dictionary<string, object>();
        for (var i = 0; i < parameters.Count; i++)
        {
            // Dates are bound as text in the parameter's QueryFormat, not as DateTime values.
            if (parameters[i].ParameterTypeCodeId == Enums.Enums.ReportParameterType.Date.Id)
            {
                _query.Params.Add(parameters[i].ProgrammaticName, parameters[i].ValueAsDate is null ? null : parameters[i].ValueAsDate.Value.ToString(parameters[i].ParamDate.QueryFormat));
            }
            else if (parameters[i].ParameterTypeCodeId == Enums.Enums.ReportParameterType.Integer.Id)
            {
                // Integer and checkbox parameters bind the nullable value as it is, and their
                // {@name} placeholders are left in the SQL, because only the final branch rewrites
                // them.
                _query.Params.Add(parameters[i].ProgrammaticName, parameters[i].ValueAsInteger is null ? null : parameters[i].ValueAsInteger.Value);
            }
            else if (parameters[i].ParameterTypeCodeId == Enums.Enums.ReportParameterType.Checkbox.Id)
            {
                _query.Params.Add(parameters[i].ProgrammaticName, parameters[i].ValueAsBoolean is null ? null : parameters[i].ValueAsBoolean.Value);
            }
            else
            {
                // Free-text values go through the keyword check first, so one listed word in a
                // value fails the whole request before the sanitizer runs.
                if (parameters[i].Value.HasValue())
                {
                    //Apply sanitization
                    if (CheckForSQLInjection(parameters[i].Value))
                    {
                        throw new Exception("Invalid Parameter Value");
                    }

                    // A new sanitizer is made for each text value.
                    var sanitizer = new Ganss.Xss.HtmlSanitizer();
                    // The sanitizer's entities are decoded again, so the value is bound as typed.
                    parameters[i].Value = System.Net.WebUtility.HtmlDecode(sanitizer.Sanitize(parameters[i].Value));
                }


                // DataTypeCodeId decides the bound type. Convert.ToDecimal and Convert.ToInt32
                // throw FormatException on text such as "abc", and ToInt32 also throws on "12.5".
                if (parameters[i].DataTypeCodeId.HasValue)
                {
                    if (parameters[i].DataTypeCodeId == Enums.Enums.DataType.Datetime.Id)
                    {
                        _query.Params.Add(parameters[i].ProgrammaticName, parameters[i].Value.HasValue() ? parameters[i].Value.ToDateTime() : null);
                    }
                    else if(parameters[i].DataTypeCodeId == Enums.Enums.DataType.Decimal.Id)
                    {
                        _query.Params.Add(parameters[i].ProgrammaticName, parameters[i].Value.HasValue() ? Convert.ToDecimal(parameters[i].Value) : null);
                    }
                    else if (parameters[i].DataTypeCodeId == Enums.Enums.DataType.Integer.Id)
                    {
                        _query.Params.Add(parameters[i].ProgrammaticName, parameters[i].Value.HasValue() ? Convert.ToInt32(parameters[i].Value) : null);
                    }
                    else if (parameters[i].DataTypeCodeId == Enums.Enums.DataType.String.Id)
                    {
                        _query.Params.Add(parameters[i].ProgrammaticName, parameters[i].Value.HasValue() ? parameters[i].Value : null);
                    }
                    else
                    {
                        // An unrecognised data type binds null whatever the text was.
                        _query.Params.Add(parameters[i].ProgrammaticName, null);
                    }
                }
                else
                {
                    // With no data type, the text is bound as a string. The quoted form '{@name}'
                    // is replaced before the bare form, so '{@From}' becomes @From and not
                    // '@From'.
                    _query.Params.Add(parameters[i].ProgrammaticName, parameters[i].Value.HasValue() ? parameters[i].Value : null);
                }

                // {@name}, quoted or not, becomes a reference to the bound parameter of that name.
                _query.Sql = _query.Sql.Replace("'{@" + parameters[i].ProgrammaticName + "}'", "@" + parameters[i].ProgrammaticName).Replace("{@" + parameters[i].ProgrammaticName + "}", "@" + parameters[i].ProgrammaticName);

            }
        }

        return this;
    }

    /// <summary>
    /// A null Sql fails inside the keyword check with NullReferenceException. The returned object
    /// is the builder's own Query, so later builder calls still change it.
    /// </summary>
    public Query Build()
    {
        if(CheckForWiteOperations(_query.Sql))
        {
            throw new Exception("Unsupported Query");
        }

        return _query;
    }

    public bool CheckForSQLInjection(string input)
    {
        var injectionError = false;

        string[] sqlCheckList = "--,;--,;,#,/*,*/,@@,char,nchar,varchar,nvarchar,alter,begin,cast,create,cursor,declare,delete,drop,end,exec,execute,fetch,insert,kill,select,sys,sysobjects,syscolumns,table,update".Split(',');
        // Doubling quotes adds no letters or symbols from the list, so it does not change which
        // entries match.
        string checkString = input.Replace("'", "''");
        for (int i = 0; i <= sqlCheckList.Length - 1; i++)
        {

            // Words count only as whole words, so "Weekend" or "Broadcast" pass.
            if (char.IsLetter(sqlCheckList[i][0]) ? Regex.IsMatch(checkString, $@"\b{sqlCheckList[i]}\b", RegexOptions.IgnoreCase) : checkString.Contains(sqlCheckList[i], StringComparison.OrdinalIgnoreCase))
            {
                injectionError = true;
                break;
            }

        }
        return injectionError;
    }

    /// <summary>
    /// Same scan as CheckForSQLInjection, but every entry is a whole-word regex. Quotes give no
    /// cover, so SQL with a literal 'drop' is still rejected, while "delete  from" with two spaces
    /// does not match the phrase entry.
    /// </summary>
    public bool CheckForWiteOperations(string input)
    {
        var writeError = false;
        string checkString = input.Replace("'", "''");
        for (int i = 0; i <= _restrictedKeywords.Length - 1; i++)
        {
            var match = Regex.Match(checkString, $@"\b{_restrictedKeywords[i]}\b", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                writeError = true;
                break;
            }
        }
        return writeError;
    }
}

/// <summary>
/// Page settings read by GetWithPaging, where CurrentPage and ItemsPerPage choose the slice.
/// </summary>
public class Paging
{
    public bool IsHavePaging { get; set; }
    public bool GatherAll { get; set; }
    public int NextPage { get; set; } // for resultAll paging next
    public bool GetPagingData { get; set; } = true; //pagination dataresult
    public int CurrentPage { get; set; } = 1;
    public int TotalPages { get; set; } = 1;
    //totalrecords
    public long TotalItems { get; set; } = 1;
    public int ItemsPerPage { get; set; } = 30;
}

/// <summary>
/// LimitSize, 300 by default, applies only when IsHaveLimit is true.
/// </summary>
public class Limit
{
    public bool IsHaveLimit { get; set; }
    public int LimitSize { get; set; } = 300;
}

/// <summary>
/// When IsAutocomplete is set, CompileDynamicQuery keeps only rows whose FilterColumn contains
/// Value.
/// </summary>
public class Autocomplete
{
    public bool IsAutocomplete { get; set; }
    public string FilterColumn { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// Carries the SQL, its bound parameters and the options that Get and GetWithPaging turn into final
/// SQL text.
/// </summary>
public class Query
{
    public Dictionary<string, object> Params { get; set; } = new Dictionary<string, object>();
    /// <summary>
    /// Selects the SqlKata compiler in GetCompiler, and so the quoting and paging syntax.
    /// </summary>
    public Guid DatabaseId;

    public string Sql { get; set; }
    public string PriorSql { get; set; }
    public Paging Paging { get; set; }
    public Limit Limit { get; set; }
    public Autocomplete Autocomplete { get; set; }
    public DynamicQuery DynamicQuery { get; set; }
    public int Overhead { get; set; }
    /// <summary>
    /// True whenever a Paging object exists, whatever its own IsHavePaging flag says.
    /// </summary>
    public bool IsHavePaging
    {
        get
        {
            return Paging is not null;
        }
    }

    /// <summary>
    /// Doubles single quotes so the value can sit inside a quoted literal, e.g. O'Brien gives
    /// O''Brien. Null gives null, which interpolates as empty text.
    /// </summary>
    private static string EscapeSqlValue(object value)
    {
        return value?.ToString()?.Replace("'", "''");
    }

    /// <summary>
    /// The value must not be null, since GetType is called on it. Types accepted by IsNumericType
    /// stay bare, booleans give True or False, DateTime keeps only the date as 'yyyy-MM-dd', and
    /// anything else is quoted and escaped.
    /// </summary>
    private string GetDynamicQueryValue(object value)
    {
        var type = value.GetType();
        if (type.IsNumericType())
        {
            return value.ToString();
        }

        var result = $"'{EscapeSqlValue(value)}'";
        TypeCode code = Type.GetTypeCode(type);

        if (code == TypeCode.Boolean)
            return value.ToString();
        if (code == TypeCode.DateTime)
            return "'" + ((DateTime)value).ToString("yyyy-MM-dd") + "'";

        return result;
    }

    /// <summary>
    /// The operator must equal a constant exactly or in lower case. Anything else falls back to
    /// equality, e.g. an unknown "eq" with 5 gives "= 5". The like forms always quote, so Contains
    /// with ab gives like '%ab%'.
    /// </summary>
    private string GetOperatorAndValue(string opt, object value)
    {
        if (opt == SyncfusionOperatorEnum.StartsWith || opt == SyncfusionOperatorEnum.StartsWith.ToLower())
        {
            return $"like '{EscapeSqlValue(value)}%'";
        }
        if (opt == SyncfusionOperatorEnum.EndsWith || opt == SyncfusionOperatorEnum.EndsWith.ToLower())
        {
            return $"like '%{EscapeSqlValue(value)}'";
        }
        if (opt == SyncfusionOperatorEnum.Contains || opt == SyncfusionOperatorEnum.Contains.ToLower())
        {
            return $"like '%{EscapeSqlValue(value)}%'";
        }
        if (opt == SyncfusionOperatorEnum.NotEqual || opt == SyncfusionOperatorEnum.NotEqual.ToLower())
        {
            return $"!= {GetDynamicQueryValue(value)}";
        }
        if (opt == SyncfusionOperatorEnum.GreaterThan || opt == SyncfusionOperatorEnum.GreaterThan.ToLower())
        {
            return $"> {GetDynamicQueryValue(value)}";
        }
        if (opt == SyncfusionOperatorEnum.GreaterThanOrEqual || opt == SyncfusionOperatorEnum.GreaterThanOrEqual.ToLower())
        {
            return $">= {GetDynamicQueryValue(value)}";
        }
        if (opt == SyncfusionOperatorEnum.LessThan || opt == SyncfusionOperatorEnum.LessThan.ToLower())
        {
            return $"< {GetDynamicQueryValue(value)}";
        }
        if (opt == SyncfusionOperatorEnum.LessThanOrEqual || opt == SyncfusionOperatorEnum.LessThanOrEqual.ToLower())
        {
            return $"<= {GetDynamicQueryValue(value)}";
        }

        return $"= {GetDynamicQueryValue(value)}";
    }

    /// <summary>
    /// Does nothing unless a limit, an autocomplete or a DynamicQuery is present, and then Sql is
    /// left unchanged. Get passes no compiler, so one is resolved from DatabaseId.
    /// </summary>
    private void CompileDynamicQuery(Compiler compiler = null!)
    {
        if ((Limit is not null && Limit.IsHaveLimit) || (Autocomplete is not null && Autocomplete.IsAutocomplete) || DynamicQuery is not null)
        {
            if(compiler is null)
            {
                compiler = GetCompiler(DatabaseId);
            }
          
            // Every semicolon is removed, even inside string literals, so the SQL can be nested as
            // the derived table st.
            Sql = Sql.Replace(";", "");
            var query = new SqlKata.Query().FromRaw("(" + Sql + ") st");
            if (Limit is not null && Limit.IsHaveLimit)
            {
                query = query.Limit(Limit.LimitSize);
            }
            if (Autocomplete is not null && Autocomplete.IsAutocomplete)
            {
                var filterString = compiler.Wrap(Autocomplete.FilterColumn) + " like '%" + EscapeSqlValue(Autocomplete.Value) + "%'";
                query = query.WhereRaw(filterString);
            }

            if(DynamicQuery is not null)
            {
                //Handle Selects
                if (DynamicQuery.Fields.Any(x => x.IsSelected))
                {
                    // When any selected field has an aggregation, the plain selected fields are
                    // grouped and each aggregate is aliased with its own field name. Region plain
                    // with Sales as sum gives Region and sum of Sales as Sales, grouped by Region.
                    // An unknown aggregation type adds nothing.
                    if(DynamicQuery.Fields.Any(x => x.IsSelected && x.AggregationType is not null))
                    {
                        //this means that we're apply aggregition
                        //Apply select and group by statements here
                        foreach (var f in DynamicQuery.Fields.Where(x => x.IsSelected))
                        {
                            if (f.AggregationType is null)
                            {
                                query = query.Select(f.Name).GroupBy(f.Name);
                            }

                            else if (f.AggregationType == "count")
                            {
                                query = query.SelectRaw("count(" + compiler.Wrap( f.Name) + ") " + compiler.Wrap(f.Name));
                            }

                            else if (f.AggregationType == "avg")
                            {
                                query = query.SelectRaw("avg(" + compiler.Wrap(f.Name) + ") " + compiler.Wrap(f.Name));
                            }

                            if (f.AggregationType == "sum")
                            {
                                query = query.SelectRaw("sum(" + compiler.Wrap(f.Name) + ") " + compiler.Wrap(f.Name));
                            }
                        }
                    }
                    else
                    {
                        var fields = DynamicQuery.Fields.Where(x => x.IsSelected).Select(x => x.Name).ToArray();
                        query = query.Select(fields);
                    }

                }
                else
                {
                    // No field selected means every column of the nested query is returned.
                    query = query.Select("*");
                }

                // Filters with a null Value are skipped. Predicate "and" adds an AND condition and
                // any other value adds OR, combined in list order.
                foreach (var filter in DynamicQuery.Filters)
                {
                    if (filter.Value == null)
                    {
                        continue;
                    }

                    string opt = GetOperatorAndValue(filter.Operator, filter.Value);
                    var where = compiler.Wrap(filter.Field) + " " + opt;
                    if (filter.Predicate == "and")
                    {
                        query = query.WhereRaw(where);
                    }
                    else
                    {
                        query = query.OrWhereRaw(where);
                    }
                }
                // Inline filters of type "filtering" are added in the same way, after the Filters
                // list.
                foreach(var filter in DynamicQuery.InlineFilters.Where(x =>  x.Type == "filtering"))
                {
                    var opt = GetOperatorAndValue(filter.Operator, filter.Value);
                    var where = compiler.Wrap(filter.ColumnName) + " " + opt;
                    if (filter.Predicate == "and")
                    {
                        query = query.WhereRaw(where);
                    }
                    else
                    {
                        query = query.OrWhereRaw(where);
                    }
                }

                // Sorting is left out for SQL Server when paging is on, because GetWithPaging
                // nests this SQL again as a derived table, and SQL Server does not allow ORDER BY
                // there without TOP or OFFSET.
                if((compiler is SqlServerCompiler && !IsHavePaging) || (compiler is not SqlServerCompiler))
                {
                    foreach (var filter in DynamicQuery.InlineFilters.Where(x => x.Type == "sorting"))
                    {
                        // Any direction other than "asc" sorts descending.
                        if(filter.SortingDirection == "asc")
                        {
                            query = query.OrderBy(filter.ColumnName);
                        }
                        else
                        {
                            query = query.OrderByDesc(filter.ColumnName);
                        }
                    }
                }

                // ReplaceAll is given a function from index to binding text, so the limit size and
                // other bindings end up as literals in place of SqlKata's ? marks and Sql becomes
                // one self-contained statement.
                var compiled = compiler.Compile(query);
                Sql = compiled.RawSql.ReplaceAll("?", i => compiled.Bindings[i].ToString());
            }
            else
            {
                var result = compiler.Compile(query);
                Sql = result.RawSql.ReplaceAll("?", i => result.Bindings[i].ToString());
            }
        }
    }

    /// <summary>
    /// Needs Paging to be set. Returns the page statement first and the count statement second. The
    /// same compiler is used for both the dynamic rewrite and the paging.
    /// </summary>
    public (string, string) GetWithPaging()
    {
        if (string.IsNullOrWhiteSpace(Sql))
        {
            throw new Exception("Invalid Query");
        }

        var compiler = GetCompiler(DatabaseId);

        CompileDynamicQuery(compiler);

        // The rewritten SQL is nested again, so the count and the page cover exactly the filtered
        // rows.
        var prior = "(" + Sql + ") st";
        //first query will get the count, and the second will get data
        var countQuery = new SqlKata.Query().FromRaw(prior).AsCount();
        var countQueryResult = compiler.Compile(countQuery);

        // ForPage skips the earlier pages, e.g. CurrentPage 3 with 30 per page skips 60 rows and
        // takes 30.
        var pageQuery = new SqlKata.Query().FromRaw(prior).ForPage(Paging.CurrentPage, Paging.ItemsPerPage);
       

        var pageQueryResult = compiler.Compile(pageQuery);
        var pageSql = pageQueryResult.RawSql.ReplaceAll("?", i => pageQueryResult.Bindings[i].ToString());
        // The count statement is taken as Sql because it adds no bindings.
        return (pageSql, countQueryResult.Sql);
    }

    /// <summary>
    /// Sql is overwritten, so a second call wraps the already rewritten SQL again.
    /// </summary>
    public string Get()
    {
        if (string.IsNullOrWhiteSpace(Sql))
        {
            throw new Exception("Invalid Query");
        }
        CompileDynamicQuery();
        return Sql;
    }

    /// <summary>
    /// Maps a connection source id to a SqlKata compiler, and throws for any other id. Trino ids
    /// get the Postgres compiler, so its quoting and paging syntax apply.
    /// </summary>
    private Compiler GetCompiler(Guid databaseId)
    {
        if (databaseId == ConnectionSource.SqlServer.Id)
        {
            return new SqlServerCompiler();
        }
        else if (databaseId == ConnectionSource.Mysql.Id)
        {
            return new MySqlCompiler();
        }
        else if (databaseId == ConnectionSource.Sqlite.Id)
        {
            return new SqliteCompiler();
        }
        else if (databaseId == ConnectionSource.Oracle.Id)
        {
            return new OracleCompiler();
        }
        else if (databaseId == ConnectionSource.PostgreSql.Id)
        {
            return new PostgresCompiler();
        }
        else if (databaseId == ConnectionSource.Firebird.Id)
        {
            return new FirebirdCompiler();
        }
        else if(databaseId == ConnectionSource.Trino.Id)
        {
            return new PostgresCompiler();
        }
        else
        {
            throw new Exception("Wrong database");
        }
    }
}
