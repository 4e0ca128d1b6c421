using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using VellaTia.Common;
using VellaTia.Harvesters;
using VellaTia.Parsers;
using VellaTia.Builders;
using HP.SSF.Common;

namespace VellaTia.Controller
{
  [DesignerCategory("")]
  public class IdfController : Component
  {
    private class HarvestBuilderGrouping
    {
      public HarvestBuilderGrouping()
      {
        Builders = new List<KeyValuePair<HarvesterTemplateBuilder, List<HarvesterPair>>>();
      }

      public List<KeyValuePair<HarvesterTemplateBuilder, List<HarvesterPair>>> Builders { get; private set; }
    }

    private class HarvesterPair
    {
      public TemplateFile Template { get; set; }

      public HarvestedFile File { get; set; }
    }

    private delegate void FindSolutionDocumentsCallback(string productInstance, AsyncOperation asyncOp);
    private SendOrPostCallback _onFindSolutionDocumentsCompletedCallback;
    private SendOrPostCallback _onFindSolutionDocumentsProgressReportCallback;

    public event EventHandler<FindSolutionsCompletedEventArgs> FindSolutionDocumentsCompleted =
      delegate { };

    public event EventHandler<FindSolutionProgressChangedEventArgs> FindSolutionDocumentsProgressChanged =
      delegate { };

    private Uri EnvironmentUri { get; set; }


    private string[] Services { get; set; }

    /// <summary>
    /// Gets or sets the harvester template service to use.
    /// </summary>
    private IHarvesterTemplateService HarvesterTemplateService { get; set; }

    /// <summary>
    /// The backing field starts as true, so the attribute's default of false does not describe the
    /// actual initial value; the constructor always overwrites it anyway.
    /// </summary>
    [DefaultValue(false)]
    private bool OptOut
    {
      get { return _optOut; }
      set { _optOut = value; }
    }
    private bool _optOut = true;

    /// <summary>
    /// Maps each caller's user state (the product instance) to its AsyncOperation. An entry's
    /// absence is how cancellation is signalled to the worker.
    /// </summary>
    private readonly ListDictionary _userStateToAsyncOp = new ListDictionary();

    /// <summary>
    /// Gets or sets the factory instance to use to find or build the harvester objects.
    /// </summary>
    private IFactory<IHarvester> HarvesterFactory { get; set; }

    /// <summary>
    /// Gets or sets the factory instance to use to find or build the parser objects.
    /// </summary>
    private IFactory<IParser<string>> ParserFactory { get; set; }

    /// <summary>
    /// Gets or sets the factory instance to use to find or build the builder objects.
    /// </summary>
    private IFactory<IBuilder<string>> BuilderFactory { get; set; }

    /// <summary>
    /// Initializes a new instance of the IdfController class.
    /// </summary>
    /// <param name="environmentUri">
    /// The base uri for the web service host.
    /// </param>
    /// <param name="services">
    /// A list of services that should be included in the response.
    /// </param>
    /// <param name="harvesterTemplateService">
    /// The harvester template service to use in all controller harvesting activities.
    /// </param>
    public IdfController(Uri environmentUri, string[] services, IHarvesterTemplateService harvesterTemplateService, bool OptOut)
      : this(environmentUri, services, harvesterTemplateService, InitializeHarvesterFactory(), InitializeParserFactory(), InitializeBuilderFactory(), OptOut)
    {
    }

    /// <summary>
    /// Initializes a new instance of the IdfController class.
    /// </summary>
    /// <param name="environmentUri">
    /// The base uri for the web service host.
    /// </param>
    /// <param name="services">
    /// A list of services that should be included in the response.
    /// </param>
    /// <param name="harvesterTemplateService">
    /// The harvester template service to use in all controller harvesting activities.
    /// </param>
    /// <param name="harvesterFactory">
    /// The factory that should be used when requesting harvester objects from this controller.
    /// </param>
    /// <param name="parserFactory">
    /// The factory that should be used when requesting parser objects from this controller.
    /// </param>
    /// <param name="builderFactory">
    /// The factory that should be used when requesting builder objects from this controller.
    /// </param>
    public IdfController(Uri environmentUri, string[] services, IHarvesterTemplateService harvesterTemplateService, 
      IFactory<IHarvester> harvesterFactory, IFactory<IParser<string>> parserFactory, IFactory<IBuilder<string>> builderFactory, bool OptOut)
    {
      InitializeCallbacks();

      EnvironmentUri = environmentUri;

      Services = services;

      HarvesterTemplateService = harvesterTemplateService;

      this.OptOut = OptOut;

      HarvesterFactory = harvesterFactory;

      ParserFactory = parserFactory;

      BuilderFactory = builderFactory;
    }

    /// <summary>
    /// Asynchronously searches the environment for the idf solution.
    /// </summary>
    /// <param name="productInstance">
    /// The uri/ip address of the product to find the idf solutions for.
    /// </param>
    /// <returns>
    /// The result of the started asynchronous operation.
    /// </returns>
    public IAsyncResult FindSolutionDocumentsAysnc(string productInstance)
    {
      AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(productInstance);

      lock (_userStateToAsyncOp.SyncRoot)
      {
        // The product instance is the task id, so two concurrent searches for the same instance
        // are rejected rather than sharing one entry.
        if (_userStateToAsyncOp.Contains(productInstance))
        {
          throw new ArgumentException("productInstance parameter must be unique", "productInstance");
        }

        _userStateToAsyncOp[productInstance] = asyncOp;
      }

      FindSolutionDocumentsCallback workerDelegate = FindSolutionDocumentsWorker;
      // The worker runs on a thread pool thread; the returned result is never needed for
      // completion because results arrive through the completed event.
      return workerDelegate.BeginInvoke(productInstance, asyncOp, null, null);
    }

    /// <summary>
    /// Cancels a find operation by task id.
    /// </summary>
    /// <param name="taskId">
    /// The id of the task.
    /// </param>
    public void CancelFindSolutionDocumentsAsync(object taskId)
    {
      lock (_userStateToAsyncOp.SyncRoot)
      {
        AsyncOperation asyncOp = _userStateToAsyncOp[taskId] as AsyncOperation;
        if (asyncOp == null)
        {
          return;
        }

        // Removing the entry is the whole cancellation: the worker polls TaskCanceled and stops at
        // its next check, and CompletionMethod then reports cancelled.
        _userStateToAsyncOp.Remove(taskId);
      }
    }

    /// <summary>
    /// Finds solution documents.
    /// </summary>
    /// <param name="productInstance">
    /// The product.
    /// </param>
    /// <returns>
    /// The find solution documents.
    /// </returns>
    public Dictionary<string, List<object>> FindSolutionDocuments(string productInstance)
    {
      // A null operation means no progress is posted and cancellation is never checked, so this
      // call runs to completion on the caller's thread.
      return FindSolutionDocuments(productInstance, null);
    }
		
    /// <summary>
    /// Get the harvester template from the service host.
    /// </summary>
    /// <param name="productLine">
    /// The product line (usually the first 3 characters in the product model name) of the product to match on.
    /// </param>
    /// <returns>
    /// The optimal harvester template or 'null' if one cannot be found or the service is inaccessible.
    /// </returns>
    public HarvesterTemplate GetHarvesterTemplate(string productLine, bool OptOut)
    {
        // The boolean is formatted with its default text, so the query carries "True" or "False".
        string productQuery = string.Format("productLine={0}&optedOut={1}", productLine, OptOut);
        return HarvesterTemplateService.GetHarvesterTemplates(productQuery);
    }

    /// <summary>
    /// Registers all known harvesters with the provided harvester factory instance.
    /// </summary>
    /// <returns>
    /// An instance of the IFactory(IHarvester) interface with all known HTTP or File harvesters already registered.
    /// </returns>
    private static IFactory<IHarvester> InitializeHarvesterFactory()
    {
      HarvesterFactory factory = new HarvesterFactory();
      factory.Register<LedmHarvester>("ledm");
      factory.Register<NetApiHarvester>("netapi");
      factory.Register<DriverHarvester>("driver");
      factory.Register<RegistryHarvester>("registry");
      factory.Register<ConnectivityHarvester>("connectivity");
      return factory;
    }

    /// <summary>
    /// Registers all known parsers with the provided parser factory instance.
    /// </summary>
    /// <returns>
    /// An instance of the IFactory(IParser) interface with all known parsers already registered.
    /// </returns>
    private static IFactory<IParser<string>> InitializeParserFactory()
    {
      ParserFactory<string> factory = new ParserFactory<string>();
      factory.Register<XpathParser>("xpath");
      factory.Register<RegExParser>("regex");
      return factory;
    }

    /// <summary>
    /// Registers all known builders with the provided builder factory instance.
    /// </summary>
    /// <returns>
    /// An instance of the IFactory(IBuilder) interface with all known builders already registered.
    /// </returns>
    private static IFactory<IBuilder<string>> InitializeBuilderFactory()
    {
      BuilderFactory<string> factory = new BuilderFactory<string>();
      factory.Register<SfsBuilder>("sfs");
      factory.Register<CompressorBuilder>("Compressor");
      factory.Register<CQSBuilder>("CQS");
      factory.Register<OcvBuilder>("OCV");
      return factory;
    }

    /// <summary>
    /// Recursively parses the ParserData object values.
    /// </summary>
    /// <param name="parser">The parser object to use.</param>
    /// <param name="matches">The match data object set to use.</param>
    /// <param name="fileText">The value to pass onto the parser.</param>
    /// <returns>The parsed results as a Dictionary object.</returns>
    private static ParseData<string> ParseRecursive(IParser<string> parser, MatchData matches, string fileText)
    {
      // A node with its own MatchExpression is parsed directly and its children are ignored; only
      // nodes without an expression descend into Matches. A node with neither yields an empty
      // result.
      ParseData<string> solution = new ParseData<string>();
      if (!Utilities.IsNullOrWhiteSpace(matches.MatchExpression))
      {
        solution = ParseData<string>.Join(solution, parser.ParseValues(fileText, matches));
      }
      else if (matches.Matches != null && matches.Matches.Count > 0)
      {
        foreach (MatchData item in matches.Matches)
        {
          solution = ParseData<string>.Join(solution, ParseRecursive(parser, item, fileText));
        }
      }

      return solution;
    }

    private bool TaskCanceled(object taskId)
    {
      // A task counts as cancelled once its entry is gone, which is also true after normal
      // completion removes it.
      lock (_userStateToAsyncOp.SyncRoot)
      {
        return _userStateToAsyncOp[taskId] == null;
      }
    }

    private void InitializeCallbacks()
    {
      _onFindSolutionDocumentsCompletedCallback = FindCompleted;
      _onFindSolutionDocumentsProgressReportCallback = ReportProgress;
    }

    // This method is invoked via the AsyncOperation object,
    // so it is guaranteed to be executed on the correct thread.
    private void FindCompleted(object operationState)
    {
      FindSolutionsCompletedEventArgs e =
        operationState as FindSolutionsCompletedEventArgs;

      // The event is initialised with an empty delegate, so raising it needs no null check.
      FindSolutionDocumentsCompleted(this, e);
    }

    // This method is invoked via the AsyncOperation object,
    // so it is guaranteed to be executed on the correct thread.
    private void ReportProgress(object state)
    {
      FindSolutionProgressChangedEventArgs e =
        state as FindSolutionProgressChangedEventArgs;
      FindSolutionDocumentsProgressChanged(this, e);
    }

    private void FindSolutionDocumentsWorker(
      string productInstance, AsyncOperation asyncOp)
    {
      Dictionary<string, List<object>> foundDocuments = null;
      Exception e = null;

      // Check that the task is not canceled.
      if (!TaskCanceled(asyncOp.UserSuppliedState))
      {
        try
        {
          foundDocuments = FindSolutionDocuments(productInstance, asyncOp);
        }
        catch (Exception ex)
        {
          // Errors are captured and delivered in the completed event instead of escaping the
          // thread pool thread.
          e = ex;
        }
      }

      // Cancellation is checked again here so a cancel during the search is reported even though
      // results were produced.
      this.CompletionMethod(foundDocuments, e, TaskCanceled(asyncOp.UserSuppliedState), asyncOp);
    }

    // This method is invoked from the asynchronous worker method.
    // It raises the AsyncCompleted event and passes a UserState
    // that let the client determine which asynchronous task has
    // completed.
    private void CompletionMethod(Dictionary<string, List<object>> foundDocuments, Exception exception, bool canceled, AsyncOperation asyncOp)
    {
      // If the task was not previously canceled,
      // remove the task from the lifetime collection.
      if (!canceled)
      {
        lock (_userStateToAsyncOp.SyncRoot)
        {
          _userStateToAsyncOp.Remove(asyncOp.UserSuppliedState);
        }
      }

      // Package the results of the operation in a
      // FindSolutionsCompletedEventArgs.
      FindSolutionsCompletedEventArgs e =
        new FindSolutionsCompletedEventArgs(foundDocuments, exception, canceled, asyncOp.UserSuppliedState);

      // End the task. The asyncOp object is responsible
      // for marshaling the call.
      asyncOp.PostOperationCompleted(_onFindSolutionDocumentsCompletedCallback, e);
    }

    /// <summary>
    /// Finds solution documents.
    /// </summary>
    /// <param name="productInstance">
    /// The product.
    /// </param>
    /// <param name="asyncOp">
    /// The async operation.
    /// </param>
    /// <returns>
    /// The find solution documents.
    /// </returns>
    /// <exception cref="System.ArgumentException">
    /// Thrown when the product instance is not valid.
    /// </exception>
    private Dictionary<string, List<object>> FindSolutionDocuments(string productInstance, AsyncOperation asyncOp)
    {
      Dictionary<string, List<object>> foundDocuments = new Dictionary<string, List<object>>();
      // This loop runs its body at most once. It exists so a cancelled async task skips the work
      // entirely while the early returns inside still exit the method.
      for (bool once = false; !once && (asyncOp == null || !this.TaskCanceled(asyncOp.UserSuppliedState)); once = true)
      {
        this.PostSolutionProgress(1, "Finding document started ...", foundDocuments, asyncOp);
        ProductInstance product = new ProductInstance(productInstance);

        if (!product.IsValid)
        {
        throw new ArgumentException(string.Format("Invalid product instance: {0}", productInstance), "productInstance");
        }

        DebugLog.LogDebugMessage("Using product instance " + productInstance);
        this.PostSolutionProgress(5, "Getting the Harvester Template...", foundDocuments, asyncOp);

        HarvesterTemplate template = GetHarvesterTemplate(product.ProductLine, OptOut);
        // A missing template or one with no builders is not an error: an empty dictionary is
        // returned.
        if (template == null || template.Builders == null || !template.Builders.Any())
        {
          this.PostSolutionProgress(99, "No templates found.", foundDocuments, asyncOp);
          return foundDocuments;
        }

        if(Services == null)
        {
          this.PostSolutionProgress(99, "The Services parameter is 'null'. No builders will be run.", foundDocuments, asyncOp);
          return foundDocuments;
        }

        // Only builders whose Service appears in Services, ignoring case, are kept. An empty
        // Services array therefore selects nothing and returns early below.
        var selectedBuilders = template.Builders.Where(b => Services.Contains(b.Service, StringComparer.InvariantCultureIgnoreCase)).ToList();

        if (selectedBuilders.Count != template.Builders.Count)
        {
          if (!selectedBuilders.Any())
          {
            this.PostSolutionProgress(99, string.Format("No templates matched list of requested services: {0}.", string.Join(", ", Services)), foundDocuments, asyncOp);
            return foundDocuments;
          }
          Utilities.DebugExpensive(() =>
          {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Some builders were removed because they were not included in the Services parameter:");
            builder.AppendFormat("\tAvailable builders: [{0}]\n", string.Join(", ", template.Builders.Select(b => b.Service).ToArray()));
            builder.AppendFormat("\tServices Parameter: [{0}]\n", string.Join(", ", Services));
            builder.AppendFormat("\tRemaining builders: [{0}]", string.Join(", ", selectedBuilders.Select(b => b.Service).ToArray()));
            return builder.ToString();
          });
        }

        // The template is narrowed in place so harvesting and parsing only touch selected
        // builders.
        template.Builders = selectedBuilders;

        Utilities.DebugExpensive(() =>
        {
          Action<StringBuilder, MatchData> recurseMatches = null;
          recurseMatches = (builder, matches) =>
          {
            if (!string.IsNullOrEmpty(matches.Name))
            {
              builder.AppendFormat("\t\t{0}: {1}\r\n", matches.Name, matches.MatchExpression);
            }

            if (matches.Matches != null)
            {
              foreach (var subMatch in matches.Matches)
              {
                recurseMatches(builder, subMatch);
              }
            }
          };

          StringBuilder text = new StringBuilder();
          text.AppendFormat("Found {0} harvester templates.\r\n", template.Builders.Aggregate(0, (i, pair) => i + pair.Files.Count));
          foreach (var bld in template.Builders)
          {
            text.AppendFormat("Builder {0}:\r\n", bld.Service);
            foreach (var file in bld.Files)
            {
              text.AppendFormat("\t{0}\r\n", file.FileName);
              recurseMatches(text, file.Matches);
            }
          }

          return text.ToString();
        });

        this.PostSolutionProgress(20, "Finished getting the harvester template.", foundDocuments, asyncOp);
        this.PostSolutionProgress(25, "Harvesting the files...", foundDocuments, asyncOp);
        var harvestedFiles = this.HarvestFiles(product.Address, template);
        Utilities.DebugExpensive(() =>
        {
          StringBuilder builder = new StringBuilder();
          builder.AppendFormat("Harvested {0} files.\r\n", harvestedFiles.Builders.Aggregate(0, (i, pair) => i + pair.Value.Count));
          foreach (var blderFile in harvestedFiles.Builders)
          {
            builder.AppendFormat("Builder {0} - {1}:\r\n", blderFile.Key.Service, blderFile.Key.Description);
            foreach (var file in blderFile.Value)
            {
              string fileText = file.File.Text;
              if (fileText != null && fileText.Length > 60)
              {
                // Long file text is cut to 59 characters plus an ellipsis so the debug log stays
                // readable.
                fileText = fileText.Substring(0, 59).Replace(Environment.NewLine, "") + "…";
              }
              builder.AppendFormat("\t{0}: {1}\r\n", file.File.Filename, fileText);
            }
          }
          return builder.ToString();
        });

        this.PostSolutionProgress(49, "Finished harvesting the files.", foundDocuments, asyncOp);
        this.PostSolutionProgress(50, "Finding solutions ...", foundDocuments, asyncOp);

        var parsedFiles = this.ParseFilesByBuilder(harvestedFiles);
        Utilities.DebugExpensive(() =>
        {
          StringBuilder builder = new StringBuilder();
          builder.AppendFormat("Parsed {0} values.\r\n", parsedFiles.Count);
          foreach (var bldPair in parsedFiles)
          {
            foreach (var record in bldPair.Value.Values)
            {
              string line = string.Join("&", (from pair in record select pair.Key + "=" + pair.Value).ToArray());
              builder.AppendLine("\t" + line);
            }
          }
          return builder.ToString();
        });

        int iter = 0;
        int max = parsedFiles.Count;
        foreach (KeyValuePair<HarvesterTemplateBuilder, ParseData<string>> pair in parsedFiles)
        {
          iter++;
          // The builder is looked up by the template's Service name; a name not registered in the
          // factory is skipped.
          IBuilder<string> builder = this.BuilderFactory.Find(pair.Key.Service);
          if (builder == null)
          {
            continue;
          }

          builder.EnvironmentUri = this.EnvironmentUri;
          builder.ProductInstance = product;
          builder.MaxRecordCount = template.RecordCount;
          List<object> valueListForTheBuilder = new List<object>();
          valueListForTheBuilder.AddRange(builder.Build(pair.Value));
          Utilities.DebugExpensive(() =>
          {
            StringBuilder builders = new StringBuilder();
            builders.AppendFormat("Output for builder {0}-{1}:\r\n", pair.Key.Service, pair.Key.Description);

            foreach (object value in valueListForTheBuilder)
            {
              builders.AppendLine("\t" + new JavaScriptSerializer().Serialize(value));
            }
            return builders.ToString();
          });

          List<object> existing;
          // Several template builders can map to one builder name, so their outputs are merged
          // under that key rather than overwriting it.
          if (foundDocuments.TryGetValue(builder.Name, out existing))
          {
            existing.AddRange(valueListForTheBuilder);
          }
          else
          {
            foundDocuments.Add(builder.Name, valueListForTheBuilder);
          }

          // Progress spreads the builder phase over 50 to 95 percent. With 4 builders the posts
          // are 61, 72, 83 and 95; integer division keeps values whole.
          this.PostSolutionProgress(50 + ((45 * iter) / max), "Finding solutions ...", foundDocuments, asyncOp);
        }

        this.PostSolutionProgress(98, "Finished getting solutions.", foundDocuments, asyncOp);
      }
      return foundDocuments;
    }

    /// <summary>
    /// Send a progress update to on the current operation.
    /// </summary>
    /// <param name="percent">
    /// The percentage complete.
    /// </param>
    /// <param name="message">
    /// The message.
    /// </param>
    /// <param name="foundDocuments">
    /// The dictionary of found documents.
    /// </param>
    /// <param name="op">
    /// The async operation instance.
    /// </param>
    private void PostSolutionProgress(int percent, string message, Dictionary<string, List<object>> foundDocuments, AsyncOperation op)
    {
      // Synchronous calls pass no operation, so progress is neither logged nor posted.
      if (op == null)
      {
        return;
      }

      DebugLog.LogDebugMessage(string.Format("{0}%: {1}", percent, message));
      FindSolutionProgressChangedEventArgs e = new FindSolutionProgressChangedEventArgs(percent, message, foundDocuments, op.UserSuppliedState);
      op.Post(_onFindSolutionDocumentsProgressReportCallback, e);
      // The short sleep yields the worker thread so posted progress can be delivered on the
      // caller's context between steps.
      Thread.Sleep(1);
    }

    /// <summary>
    /// Harvests the idf files.
    /// </summary>
    /// <param name="productInstance">
    /// The product instance.
    /// </param>
    /// <param name="harvesterTemplate">
    /// The harvester template.
    /// </param>
    /// <returns>
    /// The harvested files.
    /// </returns>
    private HarvestBuilderGrouping HarvestFiles(string productInstance, HarvesterTemplate harvesterTemplate)
    {
      HarvestBuilderGrouping harvestedFiles = new HarvestBuilderGrouping();
      Dictionary<string, IHarvester> harvesterMap = new Dictionary<string, IHarvester>();
      foreach (HarvesterTemplateBuilder builder in harvesterTemplate.Builders)
      {
        var builderFiles = new List<HarvesterPair>();
        // Files are grouped by Source so each harvester is asked once for all files it handles in
        // this builder.
        foreach (var grouping in builder.Files.GroupBy(f => f.Source))
        {
          IHarvester harvester;
          // harvesterMap is only read, never filled, so each grouping asks the factory again.
          if (!harvesterMap.TryGetValue(grouping.Key, out harvester))
          {
            harvester = this.HarvesterFactory.Find(grouping.Key);
            if (harvester == null)
            {
              DebugLog.LogDebugMessage(string.Format("Cannot find harvester with name '{0}'.", grouping.Key));
              // A source with no registered harvester is skipped and its files are absent from the
              // results.
              continue;
            }
          }

          var templateEnumerator = grouping.GetEnumerator();
          var fileEnumerator = harvester.HarvestFiles(productInstance, grouping).GetEnumerator();
          // Templates and harvested files are paired by position: the harvester must return files
          // in the same order as the group. Pairing stops at the shorter sequence.
          while(true)
          {
            try
            {
              bool hasTemplate = templateEnumerator.MoveNext();
              bool hasFile = fileEnumerator.MoveNext();
              if(!hasTemplate || !hasFile)
              {
                break;
              }

              builderFiles.Add(new HarvesterPair
              {
                Template = templateEnumerator.Current,
                File = fileEnumerator.Current
              });
            }
            catch (Exception ex)
            {
              DebugLog.LogDebugMessage("error in idfcontroller: " + ex.Message);
              // An exception from either enumerator ends this source's pairing; pairs already
              // added are kept.
              break;
            }
          }
        }

        // Every selected builder gets an entry, even with no harvested files, so it still reaches
        // parsing and building.
        harvestedFiles.Builders.Add(
          new KeyValuePair<HarvesterTemplateBuilder, List<HarvesterPair>>(builder, builderFiles));
      }

      return harvestedFiles;
    }

    private List<KeyValuePair<HarvesterTemplateBuilder, ParseData<string>>> ParseFilesByBuilder(HarvestBuilderGrouping harvestedFiles)
    {
      Dictionary<string, IParser<string>> parsers = new Dictionary<string, IParser<string>>();
      var files = new List<KeyValuePair<HarvesterTemplateBuilder, ParseData<string>>>();
      foreach (var builderGroup in harvestedFiles.Builders)
      {
        var solution = new ParseData<string>();
        foreach (var item in builderGroup.Value)
        {
          TemplateFile template = item.Template;
          IParser<string> parser;
          // The parsers cache is only read, so each file triggers a factory lookup.
          if (!parsers.TryGetValue(template.MatchType, out parser))
          {
            parser = ParserFactory.Find(template.MatchType);
          }

          // Files whose MatchType has no registered parser contribute nothing to the builder's
          // values.
          if (parser != null)
          {
            solution = ParseData<string>.Join(solution, ParseRecursive(parser, template.Matches, item.File.Text));
          }
        }

        // Results keep the builder order of the template, which fixes the order builders run and
        // progress advances.
        files.Add(new KeyValuePair<HarvesterTemplateBuilder, ParseData<string>>(builderGroup.Key, solution));
      }

      return files;
    }
  }
}
