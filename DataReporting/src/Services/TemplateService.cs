/*
 * Keeps two lists of report templates and turns any of them into a new draft report document. One
 * list is built in code; the other is read from, and written back to, a storage service. The
 * constructor builds the built-in list first, adding a table-of-contents block to twelve of its
 * templates, and then loads the stored list; both lists live as long as the instance. Lookups
 * return the built-in templates ahead of the stored ones, while saving and deleting change only
 * the stored list and rewrite all of it through the storage service each time. A new report gets a
 * common draft shell and fresh copies of the chosen template's blocks, so editing the report
 * leaves the template unchanged.
 */
using System;
using System.Collections.Generic;
using DataReporting.Models;

namespace DataReporting.Services
{
    /// <summary>
    /// Provides access to the built-in report templates (EN/FR) and creates reports from them.
    /// </summary>
    public class TemplateService : ITemplateService
    {
        /// <summary>
        /// Built-in templates produced by BuildTemplates. The list is filled once in the
        /// constructor and no method of this class changes it afterwards. CreateFromTemplate copies
        /// their block lists and never hands them to a document directly, so every report built
        /// from them starts from the same content.
        /// </summary>
        private readonly List<ReportTemplate> _builtIn;
        /// <summary>
        /// Templates saved by the user, loaded from storage at construction. Each save or delete
        /// edits this in-memory list first and then hands the whole list to the storage Save call.
        /// Entries are the same objects callers passed to SaveAsCustomTemplate, not copies of them.
        /// </summary>
        private readonly List<ReportTemplate> _custom;
        /// <summary>
        /// Storage behind _custom. Load is called once, in the constructor; Save is called after
        /// every change to _custom, and every Save writes the full list rather than a single
        /// template.
        /// </summary>
        private readonly CustomTemplateStorageService _customStorage;

        // ------------------------------------------------------------------ ctor

        /// <summary>
        /// Parameterless constructor using the default custom template storage.
        /// </summary>
        public TemplateService() : this(new CustomTemplateStorageService()) { }

        /// <summary>
        /// Takes the storage service from the caller, which lets the stored templates come from
        /// somewhere other than the default storage. The parameterless constructor reaches this one
        /// with a new default instance.
        /// </summary>
        public TemplateService(CustomTemplateStorageService customStorage)
        {
            // A null argument falls back to a new default storage instance, so _customStorage is
            // never null after construction and the Save calls below need no null check.
            _customStorage = customStorage ?? new CustomTemplateStorageService();
            // Built-in templates are created before stored ones are loaded. If loading throws, the
            // exception leaves the constructor and no instance is produced, even though the
            // built-in list was already made.
            _builtIn = BuildTemplates();
            // The list returned by Load becomes _custom itself, so the later RemoveAll and Add
            // calls change that same list object.
            _custom = _customStorage.Load();
        }

        // ---------------------------------------------------------------- ITemplateService

        #region ITemplateService implementation

        /// <inheritdoc/>
        public List<ReportTemplate> GetAll()
        {
            // A new list is returned on each call, so a caller can add or remove entries without
            // touching _builtIn or _custom. The template objects inside are still the shared ones,
            // and changing one of them changes what this service holds.
            var combined = new List<ReportTemplate>(_builtIn);
            // Stored templates follow the built-in ones. With nothing stored, the result holds the
            // 16 built-in templates in the order BuildTemplates produced them; with three stored
            // templates it holds 19, with the stored three last.
            combined.AddRange(_custom);
            // A stored template that shares an Id with a built-in one appears twice, once in each
            // part of the list; nothing here removes duplicates.
            return combined;
        }

        /// <inheritdoc/>
        public List<ReportTemplate> GetByLanguage(string language)
        {
            // Only built-in templates are filtered by language. The comparison is ordinal and
            // ignores case, so "en", "EN" and "En" each match the 13 English built-in templates. A
            // null language matches none of them, because every built-in template has a non-null
            // Language.
            var results = new List<ReportTemplate>();
            // The order of _builtIn is kept, so the result lists English templates with a TOC
            // first, followed by the Qualification and Client Summary templates, which have none.
            foreach (var t in _builtIn)
                if (string.Equals(t.Language, language, StringComparison.OrdinalIgnoreCase))
                    results.Add(t);
            // Custom templates are always included regardless of language
            results.AddRange(_custom);
            // Example: "FR" returns the 3 French built-in templates followed by every stored
            // template. An unknown code such as "DE" returns only the stored templates. An empty
            // store with "DE" returns an empty list, not null.
            return results;
        }

        /// <inheritdoc/>
        public void SaveAsCustomTemplate(ReportTemplate template)
        {
            // Rejecting null here keeps null entries out of _custom. The Id lambdas in this method
            // and in the other methods read t.Id and would throw on a null element.
            if (template == null) throw new ArgumentNullException(nameof(template));
            // Any stored template with the same Id is removed first, so saving twice under one Id
            // leaves a single entry. The comparison is ordinal and case-sensitive, so "MyTpl" and
            // "mytpl" stay as two separate entries. A replaced template moves to the end of the
            // list instead of keeping its old position.
            _custom.RemoveAll(t => t.Id == template.Id);
            // The caller's object itself goes into the list. Later changes the caller makes to it
            // show in GetAll and CreateFromTemplate at once, and reach storage only when a later
            // Save writes them out.
            _custom.Add(template);
            // The whole list is written on every save. The in-memory change has already been made
            // by this point, so if Save throws, _custom holds the new template while storage does
            // not until a later Save succeeds.
            _customStorage.Save(_custom);
        }

        /// <inheritdoc/>
        public void DeleteCustomTemplate(string id)
        {
            // Removes every stored template whose Id equals the argument under ordinal,
            // case-sensitive comparison; built-in templates are never affected. An unknown Id, or
            // one that differs only in case, removes nothing. A null id removes any stored
            // templates whose Id is null.
            _custom.RemoveAll(t => t.Id == id);
            // Save runs even when nothing was removed, so deleting an unknown Id still rewrites
            // storage with an unchanged list.
            _customStorage.Save(_custom);
        }

        /// <inheritdoc/>
        public bool IsCustomTemplate(string id)
        {
            // Null and empty Ids are answered false at once, without scanning the list.
            if (string.IsNullOrEmpty(id)) return false;
            // Only _custom is scanned, with exact, case-sensitive matching. A built-in Id such as
            // "fat-en" returns false. "MYTPL" also returns false when the stored Id is "MyTpl",
            // even though CreateFromTemplate, which ignores case, would find that template.
            foreach (var t in _custom)
                if (t.Id == id) return true;
            // Reaching here means no stored template had exactly this Id.
            return false;
        }

        /// <inheritdoc/>
        public ReportDocument CreateFromTemplate(string templateId, ReportMetadata metadata, string language)
        {
            // The lookup runs in two passes, built-in templates first and then stored ones, each
            // using ordinal matching that ignores case. The first match wins, so this method can
            // never reach a stored template whose Id equals a built-in Id apart from case, such as
            // "FAT-EN".
            ReportTemplate template = null;
            // The built-in list has 16 entries, so the first pass costs at most 16 comparisons
            // before the stored list is tried.
            foreach (var t in _builtIn)
            {
                // Case is ignored here, unlike in SaveAsCustomTemplate and IsCustomTemplate.
                // "Fat-En" therefore resolves to the built-in "fat-en".
                if (string.Equals(t.Id, templateId, StringComparison.OrdinalIgnoreCase))
                {
                    // The template is kept by reference only to read its Name and DefaultBlocks
                    // below; it is not handed on to the document.
                    template = t;
                    break;
                }
            }
            // Also look in custom templates
            if (template == null)
            {
                // Reached only when no built-in Id matched. The stored list is searched in its
                // current order, so if two stored templates differ only in the case of their Id,
                // the earlier one is used. Because re-saving moves a template to the end,
                // re-saving one of them can change which one wins.
                foreach (var t in _custom)
                {
                    // Uses the same case-insensitive ordinal rule as the built-in pass, so both
                    // passes treat a given templateId the same way.
                    if (string.Equals(t.Id, templateId, StringComparison.OrdinalIgnoreCase))
                    {
                        template = t;
                        break;
                    }
                }
            }
            // A null, empty or unknown templateId ends here with an ArgumentException naming
            // templateId, and no document is built. Callers that take Ids from user input have to
            // expect this exception, because there is no null-returning variant.
            if (template == null)
                throw new ArgumentException($"Template not found: {templateId}", nameof(templateId));

            // Builds the shared draft shell first. The document's Language is the language
            // argument, not template.Language, so a French template asked for with "EN" gives a
            // document marked "EN" whose headings are still French.
            var doc = CreateBaseDocument(metadata, language);
            // Title and TemplateName both receive the template's display Name, not its Id. For
            // example, "fat-en" gives both the value "FAT — Factory Acceptance Test".
            doc.Title = template.Name;
            doc.TemplateName = template.Name;
            // Blocks are copied so the new report and the template share no block or row objects.
            // Each copy gets a new Guid Id, while Order values come across unchanged; for a
            // built-in template with a TOC they run 0 to n-1 with no gaps. Block types that
            // CopyBlock does not handle are left out of the copy.
            doc.Blocks = DeepCopyBlocks(template.DefaultBlocks);
            return doc;
        }

        /// <inheritdoc/>
        public ReportDocument CreateBlank(ReportMetadata metadata, string language)
        {
            // Uses the same draft shell as CreateFromTemplate, so a blank report starts with the
            // same Author, Reference, Status and revision as one built from a template.
            var doc = CreateBaseDocument(metadata, language);
            // The title is fixed English text whatever the language argument is. The same holds
            // for the "Introduction" heading below.
            doc.Title = "New Report";
            // "Blank" fills the slot that holds the template name in CreateFromTemplate. No
            // template of that name exists, so this value cannot be passed back to
            // CreateFromTemplate as an Id.
            doc.TemplateName = "Blank";
            // A blank report still starts with one level-1 "Introduction" header at Order 0, so
            // its block list is never empty when it is created.
            doc.Blocks = new List<ReportBlock>
            {
                new SectionHeaderBlock
                {
                    // Each call makes its own Guid, so two blank reports do not reuse one header
                    // object or Id.
                    Id    = Guid.NewGuid().ToString(),
                    Order = 0,
                    Level = 1,
                    Title = "Introduction"
                }
            };
            return doc;
        }

        #endregion

        // ------------------------------------------------------------------ helpers

        private ReportDocument CreateBaseDocument(ReportMetadata metadata, string language)
        {
            // Author is metadata.Engineer when metadata is present and Engineer is non-empty.
            // Otherwise it falls back to the name from Environment.UserName for the running
            // process. For example, null metadata, or an Engineer of "", both give the current
            // user name.
            string author = (metadata != null && !string.IsNullOrEmpty(metadata.Engineer))
                ? metadata.Engineer
                : Environment.UserName;

            // The time is read once so that CreatedAt, ModifiedAt and Reference all come from the
            // same instant. Separate DateTime.Now calls could fall on either side of midnight or
            // New Year and disagree with each other. The value is local time, not UTC.
            DateTime now = DateTime.Now;

            // Every new document starts as a Draft at revision "1.0", with an empty revision list
            // and a fresh Guid Id. Metadata is the caller's object, which may be null. Reference
            // is "REP-", the four-digit year, "-", then the two-digit month and two-digit day, so
            // all documents created on the same day share one Reference. Their Guid Ids are what
            // tell them apart.
            return new ReportDocument
            {
                Id              = Guid.NewGuid().ToString(),
                CreatedAt       = now,
                ModifiedAt      = now,
                Status          = ReportStatus.Draft,
                CurrentRevision = "1.0",
                Revisions       = new List<ReportRevision>(),
                Language        = language,
                Metadata        = metadata,
                Author          = author,
                Reference       = "REP-" + now.ToString("yyyy") + "-" + now.ToString("MMdd")
            };
        }

        /// <summary>
        /// Copies a template's block list into a new list through CopyBlock. A null source gives an
        /// empty list, so a template without DefaultBlocks still produces a document whose Blocks
        /// list is not null.
        /// </summary>
        private List<ReportBlock> DeepCopyBlocks(List<ReportBlock> source)
        {
            if (source == null) return new List<ReportBlock>();
            // The capacity is the source count, but the result can be shorter, because null
            // entries and unhandled block types are dropped.
            var list = new List<ReportBlock>(source.Count);
            // Source order is kept: the copies are appended in the same sequence as the template's
            // list, whatever their Order values are.
            foreach (var b in source)
            {
                var copy = CopyBlock(b);
                // CopyBlock returns null for a null entry and for block types it does not handle,
                // and such entries are skipped instead of failing the whole copy. The remaining
                // blocks keep their original Order, so a gap can appear. For example, source
                // Orders 0, 1 and 2 with an unhandled block at 1 give copies with Orders 0 and 2.
                if (copy != null) list.Add(copy);
            }
            return list;
        }

        /// <summary>
        /// Maps each known block type to a new instance of the same type, with a new Guid Id and
        /// the source's field values. The type checks run in sequence, and the first one that
        /// matches decides the copy. A null block matches none of them and falls through to the
        /// final return.
        /// </summary>
        private ReportBlock CopyBlock(ReportBlock block)
        {
            // Header copies keep Level and Title. The strings are shared with the source, and
            // since strings cannot be changed, editing the copy's Title only replaces the
            // reference on the copy.
            if (block is SectionHeaderBlock sh)
                return new SectionHeaderBlock
                {
                    Id    = Guid.NewGuid().ToString(),
                    Order = sh.Order,
                    Level = sh.Level,
                    Title = sh.Title
                };

            // Both RtfContent and PlainText are carried over, and whichever one the source set
            // comes along with it. Built-in template text blocks set only PlainText.
            if (block is TextBlock tb)
                return new TextBlock
                {
                    Id         = Guid.NewGuid().ToString(),
                    Order      = tb.Order,
                    RtfContent = tb.RtfContent,
                    PlainText  = tb.PlainText
                };

            // Image fields are assigned one by one. ImageData is assigned as-is rather than
            // duplicated here, so the copy and the source refer to the same ImageData value.
            if (block is ImageBlock img)
            {
                // Every image property shown is passed across, including the acquisition details
                // (ChannelName, SampleRate, AcquisitionTime, Unit) and WidthPercent. A property
                // added to ImageBlock later would be lost in copies unless it is also listed here.
                return new ImageBlock
                {
                    Id              = Guid.NewGuid().ToString(),
                    Order           = img.Order,
                    ImageData       = img.ImageData,
                    Caption         = img.Caption,
                    ChannelName     = img.ChannelName,
                    SampleRate      = img.SampleRate,
                    AcquisitionTime = img.AcquisitionTime,
                    Unit            = img.Unit,
                    WidthPercent    = img.WidthPercent,
                    SourceModule    = img.SourceModule
                };
            }

            // Tables are rebuilt at both levels. Headers becomes a new list, or an empty one when
            // the source has none, and every row goes through DeepCopyRows. Filling a cell in a
            // report therefore leaves the template's empty cells untouched.
            if (block is StatisticsTableBlock tbl)
            {
                return new StatisticsTableBlock
                {
                    Id      = Guid.NewGuid().ToString(),
                    Order   = tbl.Order,
                    Title   = tbl.Title,
                    Headers = tbl.Headers != null ? new List<string>(tbl.Headers) : new List<string>(),
                    Rows    = DeepCopyRows(tbl.Rows)
                };
            }

            // A page break has no content of its own, so only a new Id and the source's Order are
            // set. The Order is read through block because this check binds no pattern variable.
            if (block is PageBreakBlock)
                return new PageBreakBlock { Id = Guid.NewGuid().ToString(), Order = block.Order };

            // Cover fields are copied exactly as the template stores them; nothing here fills them
            // from the document's metadata. The built-in covers set only Title and Subtitle, so
            // the other fields come across as they are on the source.
            if (block is CoverPageBlock cover)
            {
                return new CoverPageBlock
                {
                    Id          = Guid.NewGuid().ToString(),
                    Order       = cover.Order,
                    Title       = cover.Title,
                    Subtitle    = cover.Subtitle,
                    ProjectName = cover.ProjectName,
                    ClientName  = cover.ClientName,
                    Engineer    = cover.Engineer,
                    CompanyName = cover.CompanyName,
                    Reference   = cover.Reference,
                    Revision    = cover.Revision,
                    Date        = cover.Date
                };
            }

            // Header fields are copied first, and the items are added afterwards into the new
            // block's own Items collection.
            if (block is ChecklistBlock cl)
            {
                var copy = new ChecklistBlock
                {
                    Id    = Guid.NewGuid().ToString(),
                    Order = cl.Order,
                    Title = cl.Title,
                    Description = cl.Description
                };
                // Each item is recreated with its Text, IsChecked and Category, so ticking a box
                // in a report leaves the template's item unchanged. When the source's Items is
                // null, the copy keeps whatever Items the ChecklistBlock initializer produced.
                if (cl.Items != null)
                    foreach (var item in cl.Items)
                        copy.Items.Add(new ChecklistItem
                        {
                            Text      = item.Text,
                            IsChecked = item.IsChecked,
                            Category  = item.Category
                        });
                return copy;
            }

            // Like checklists, the signature block's header fields are copied first and its
            // entries added afterwards into the new block's Entries.
            if (block is SignatureBlock sig)
            {
                var copy = new SignatureBlock
                {
                    Id    = Guid.NewGuid().ToString(),
                    Order = sig.Order,
                    Title = sig.Title
                };
                // Each entry is recreated with all six shown fields, including IsSigned, Date and
                // SignatureNote, so a template entry that was marked as signed stays signed in the
                // copy. A null Entries on the source adds nothing.
                if (sig.Entries != null)
                    foreach (var e in sig.Entries)
                        copy.Entries.Add(new SignatureEntry
                        {
                            Name     = e.Name,
                            Role     = e.Role,
                            Company  = e.Company,
                            Date     = e.Date,
                            IsSigned = e.IsSigned,
                            SignatureNote = e.SignatureNote
                        });
                return copy;
            }

            // Only Id, Order and Title are set on the TOC copy. For built-in templates, Title is
            // the English or French text chosen in BuildTemplates.
            if (block is TableOfContentsBlock toc)
                return new TableOfContentsBlock
                {
                    Id    = Guid.NewGuid().ToString(),
                    Order = toc.Order,
                    Title = toc.Title
                };

            // Any other block type, and a null block, end here, and DeepCopyBlocks drops the null.
            // A new block type needs its own branch above; without one it disappears from
            // documents created from templates.
            return null;
        }

        /// <summary>
        /// Copies table rows at two levels: a new outer list and a new inner list for each row. A
        /// null rows argument gives an empty table, and a null row becomes an empty row, so the
        /// result contains no null entries.
        /// </summary>
        private List<List<string>> DeepCopyRows(List<List<string>> rows)
        {
            if (rows == null) return new List<List<string>>();
            // Each source row produces exactly one result row, so row positions and the row count
            // are kept. A table with 6 rows, one of them null, gives 6 rows, the null one now
            // empty.
            var list = new List<List<string>>(rows.Count);
            // The cell strings themselves are shared, which leaves the copy independent because
            // strings cannot be changed and only the lists need to be new.
            foreach (var row in rows)
                list.Add(row != null ? new List<string>(row) : new List<string>());
            return list;
        }

        // ------------------------------------------------------------------ template definitions

        /// <summary>Inserts a TOC block after the first CoverPageBlock (or at position 0).</summary>
        private static List<ReportBlock> WithToc(List<ReportBlock> blocks, string tocTitle = "Table of Contents")
        {
            // Only the list is copied. The block objects are the same ones, and their Order values
            // are overwritten in place by the loop below.
            var result = new List<ReportBlock>(blocks);
            // The default of 0 puts the TOC first when there is no cover page. For example, the
            // mechanical test templates have no cover, so the TOC becomes Order 0 and
            // "Introduction" moves to Order 1.
            int insertAt = 0;
            // The scan goes by list position, not by Order value, so the TOC lands after the cover
            // wherever it sits in the list.
            for (int i = 0; i < result.Count; i++)
            {
                // Only the first cover page counts, and the TOC goes directly after it. The FAT
                // template has its cover at index 0, so insertAt is 1.
                if (result[i] is CoverPageBlock) { insertAt = i + 1; break; }
            }
            // The Order set here equals the insert index. The renumbering loop below would assign
            // the same value anyway.
            result.Insert(insertAt, new TableOfContentsBlock
            {
                Id    = Guid.NewGuid().ToString(),
                Order = insertAt,
                Title = tocTitle
            });
            // Renumbers every block to its list index, so Order stays a gap-free 0 to n-1 sequence
            // after the insert. In FAT, the blocks that had Orders 1 to 16 become 2 to 17, the TOC
            // holds 1 and the cover stays at 0. Any gaps in the input Orders are closed here as
            // well.
            for (int i = 0; i < result.Count; i++) result[i].Order = i;
            return result;
        }

        /// <summary>
        /// Builds the fixed template set: twelve templates receive a TOC block and four do not. The
        /// order of the returned list is the order in which GetAll and GetByLanguage list the
        /// built-in templates.
        /// </summary>
        private List<ReportTemplate> BuildTemplates()
        {
            // The array holds exactly the templates that receive a TOC. Each Build method creates
            // a new template with new block objects and Guid Ids, so separate TemplateService
            // instances share no template or block objects.
            var builtIn = new[]
            {
                BuildFatEN(), BuildSatEN(), BuildIqEN(), BuildOqEN(), BuildPqEN(),
                BuildHydroTurbineFatEN(), BuildHydroTurbineSatEN(), BuildHydroTurbineIqEN(),
                BuildHydroFirstRotationEN(), BuildHydroVibrationBaselineEN(),
                BuildMechanicalTestEN(), BuildMechanicalTestFR()
            };
            // Insert a TOC block into each of these templates
            foreach (var t in builtIn)
            {
                // An exact, case-sensitive match on "FR" chooses the French TOC title; every other
                // language, including "fr", gets the English title. In this array only
                // mechanical-test-fr is French.
                var tocTitle = t.Language == "FR" ? "Table des matières" : "Table of Contents";
                // DefaultBlocks is replaced by the list WithToc returns, whose block objects are
                // the template's own, now renumbered.
                t.DefaultBlocks = WithToc(t.DefaultBlocks, tocTitle);
            }

            // The twelve templates with a TOC come first in the final list, followed by the four
            // without one.
            var templates = new List<ReportTemplate>();
            templates.AddRange(builtIn);
            // Qualification and Client Summary in English and French are added without a TOC.
            // Their Orders stay as written, 0 to 8 and 0 to 3.
            templates.Add(BuildQualificationEN());
            templates.Add(BuildClientSummaryEN());
            templates.Add(BuildQualificationFR());
            templates.Add(BuildClientSummaryFR());
            // The list holds 16 built-in templates: 13 English and 3 French.
            return templates;
        }

        // ----- Mechanical Test Report -----

        private ReportTemplate BuildMechanicalTestEN() => new ReportTemplate
        {
            Id          = "mechanical-test-en",
            Name        = "Mechanical Test Report",
            Language    = "EN",
            Description = "Standard mechanical test report with setup, instrumentation, results and analysis sections.",
            Category    = "Engineering",
            DefaultBlocks = new List<ReportBlock>
            {
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 0, Level = 1, Title = "Introduction" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 1, PlainText = "Describe the purpose of this test..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 2, Level = 1, Title = "Test Conditions" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 2, Title = "Test Setup" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 4, PlainText = "Describe the experimental setup..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 2, Title = "Instrumentation" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 6, Level = 1, Title = "Results" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "Analysis" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 8, PlainText = "Analyze and interpret the results..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 9, Level = 1, Title = "Conclusion" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 10, PlainText = "Summarize the key findings..." }
            }
        };

        // ----- Qualification Report -----

        private ReportTemplate BuildQualificationEN() => new ReportTemplate
        {
            Id          = "qualification-en",
            Name        = "Qualification Report",
            Language    = "EN",
            Description = "Qualification report covering scope, procedure, measurements, results and acceptance criteria.",
            Category    = "Quality",
            DefaultBlocks = new List<ReportBlock>
            {
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 0,  Level = 1, Title = "Scope" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 1, PlainText = "Define the scope of this qualification..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 2,  Level = 1, Title = "Reference Documents" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3,  Level = 1, Title = "Test Procedure" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 4,  Level = 2, Title = "Setup" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5,  Level = 2, Title = "Measurements" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 6,  Level = 1, Title = "Results" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7,  Level = 1, Title = "Acceptance Criteria" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 8,  Level = 1, Title = "Conclusion" }
            }
        };

        // ----- Client Summary Report -----

        private ReportTemplate BuildClientSummaryEN() => new ReportTemplate
        {
            Id          = "client-summary-en",
            Name        = "Client Summary Report",
            Language    = "EN",
            Description = "High-level client-facing summary with executive summary, key findings and recommendations.",
            Category    = "Client",
            DefaultBlocks = new List<ReportBlock>
            {
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 0, Level = 1, Title = "Executive Summary" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 1, PlainText = "Provide a high-level overview of the project and findings..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 2, Level = 1, Title = "Key Findings" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "Recommendations" }
            }
        };

        // ----- Hydro Turbine: Factory Acceptance Test -----

        private ReportTemplate BuildHydroTurbineFatEN() => new ReportTemplate
        {
            Id          = "hydro-turbine-fat-en",
            Name        = "Hydro Turbine — Factory Acceptance Test",
            Language    = "EN",
            Description = "FAT protocol for hydraulic turbines (Francis, Kaplan, Pelton) performed at the manufacturer's facility before shipment.",
            Category    = "Hydroelectric",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0,
                    Title = "Factory Acceptance Test — Hydraulic Turbine", Subtitle = "FAT Protocol" },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Scope and Objectives" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText =
                    "This FAT protocol covers the verification of the hydraulic turbine unit and its " +
                    "associated equipment prior to shipment from the manufacturer. The test is performed " +
                    "in the presence of the client's representative." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Equipment Under Test" },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 4,
                    Title = "Turbine Identification",
                    Headers = new List<string> { "Item", "Description", "Manufacturer", "Model / Serial No.", "Rated Value" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Runner", "", "", "", "" },
                        new List<string> { "Shaft", "", "", "", "" },
                        new List<string> { "Guide vane assembly", "", "", "", "" },
                        new List<string> { "Governor / actuator", "", "", "", "" },
                        new List<string> { "Generator", "", "", "", "" },
                        new List<string> { "Excitation system", "", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 1, Title = "3. Reference Documents" },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 6,
                    Title = "Reference Documents",
                    Headers = new List<string> { "Document", "Reference No.", "Revision" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Technical specification", "", "" },
                        new List<string> { "Design drawings", "", "" },
                        new List<string> { "IEC 60193 (turbine testing)", "", "" },
                        new List<string> { "IEC 60034 (generator)", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "4. Dimensional and Visual Inspection" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 8,
                    Title = "Runner and Shaft Inspection",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Runner profile dimensions within drawing tolerances" },
                        new ChecklistItem { Text = "Runner blade surface — no cracks, porosity or weld defects" },
                        new ChecklistItem { Text = "Runner static balance confirmed (within specification)" },
                        new ChecklistItem { Text = "Shaft straightness and runout within tolerance" },
                        new ChecklistItem { Text = "Coupling flange flatness and bolt-circle diameter verified" },
                        new ChecklistItem { Text = "Journal bearing surfaces inspected and free of scoring" },
                        new ChecklistItem { Text = "Labyrinth seal clearances measured and recorded" }
                    }
                },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 9,
                    Title = "Guide Vanes and Spiral Casing",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Number of guide vanes matches specification" },
                        new ChecklistItem { Text = "Guide vane clearance uniform around full circle" },
                        new ChecklistItem { Text = "Servomotor stroke and travel verified" },
                        new ChecklistItem { Text = "Wicket gate full-open and full-closed positions confirmed" },
                        new ChecklistItem { Text = "Spiral casing pressure test completed (hydrostatic)" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 10, Level = 1, Title = "5. Mechanical Performance Tests" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 11,
                    Title = "Performance Checks",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "No-load test run — vibration levels within IEC limits" },
                        new ChecklistItem { Text = "Bearing temperature stabilized within specification" },
                        new ChecklistItem { Text = "Oil pressure (lubrication circuit) confirmed" },
                        new ChecklistItem { Text = "Seal water flow rate measured and recorded" },
                        new ChecklistItem { Text = "Governor response time tested (open/close cycle)" },
                        new ChecklistItem { Text = "Speed rise on load rejection within specification" },
                        new ChecklistItem { Text = "Runout measured at guide bearing location" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 12, Level = 1, Title = "6. Electrical and Generator Checks" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 13,
                    Title = "Generator Electrical Verification",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Insulation resistance (IR) test — stator winding ≥ specification (MΩ)" },
                        new ChecklistItem { Text = "Rotor winding IR test completed" },
                        new ChecklistItem { Text = "High-potential (hipot) test performed per IEC 60034" },
                        new ChecklistItem { Text = "Winding resistance balanced across phases" },
                        new ChecklistItem { Text = "No-load voltage and frequency verified" },
                        new ChecklistItem { Text = "Excitation current at rated voltage recorded" },
                        new ChecklistItem { Text = "Protection relay settings verified" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 14, Level = 1, Title = "7. Measurement Results" },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 15,
                    Title = "Key Measurements",
                    Headers = new List<string> { "Parameter", "Unit", "Specified", "Measured", "Pass/Fail" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Runner static imbalance", "g·m", "", "", "" },
                        new List<string> { "Shaft runout (guide brg)", "mm", "", "", "" },
                        new List<string> { "Labyrinth clearance", "mm", "", "", "" },
                        new List<string> { "Vibration — no load", "mm/s", "", "", "" },
                        new List<string> { "Bearing temperature", "°C", "", "", "" },
                        new List<string> { "Stator IR", "MΩ", "", "", "" },
                        new List<string> { "No-load voltage", "V", "", "", "" },
                        new List<string> { "Rated speed", "rpm", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 16, Level = 1, Title = "8. Non-conformances and Actions" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 17, PlainText =
                    "Record any deviation from specification, its impact, and the corrective action agreed between supplier and client." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 18, Level = 1, Title = "9. Conclusion" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 19, PlainText =
                    "Overall FAT result: PASS / FAIL / CONDITIONAL PASS\n\n" +
                    "Equipment is / is not authorized for shipment to site." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 20, Level = 1, Title = "10. Approval" },
                new SignatureBlock { Id = Guid.NewGuid().ToString(), Order = 21,
                    Title = "FAT Approval Signatures",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Commissioning Engineer", Role = "Supplier" },
                        new SignatureEntry { Name = "Quality Inspector",       Role = "Supplier QA" },
                        new SignatureEntry { Name = "Client Representative",   Role = "Owner / Operator" }
                    }
                }
            }
        };

        // ----- Hydro Turbine: Site Acceptance Test -----

        private ReportTemplate BuildHydroTurbineSatEN() => new ReportTemplate
        {
            Id          = "hydro-turbine-sat-en",
            Name        = "Hydro Turbine — Site Acceptance Test",
            Language    = "EN",
            Description = "SAT protocol for hydraulic turbine installation on-site, covering civil, mechanical, electrical and control system verification.",
            Category    = "Hydroelectric",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0,
                    Title = "Site Acceptance Test — Hydraulic Turbine", Subtitle = "SAT Protocol" },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Scope" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText =
                    "Verify that the hydraulic turbine unit is correctly installed at site, all interconnections " +
                    "are complete, and the unit is ready for commissioning tests." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Civil and Structural Checks" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 4,
                    Title = "Civil Verification",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Powerhouse floor elevation matches design" },
                        new ChecklistItem { Text = "Draft tube and spiral casing embedded correctly" },
                        new ChecklistItem { Text = "Anchor bolts torqued to specification" },
                        new ChecklistItem { Text = "Grout under sole plates — no voids (hammer test)" },
                        new ChecklistItem { Text = "Access platforms and safety railings installed" },
                        new ChecklistItem { Text = "Crane / lifting equipment certified and functional" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 1, Title = "3. Mechanical Installation" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 6,
                    Title = "Turbine Mechanical Checks",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Shaft alignment (turbine / generator) within specification" },
                        new ChecklistItem { Text = "Coupling bolts installed and torqued" },
                        new ChecklistItem { Text = "Guide bearing clearances re-checked after alignment" },
                        new ChecklistItem { Text = "Thrust bearing assembly and pre-load verified" },
                        new ChecklistItem { Text = "Governor oil pressure system filled and bled" },
                        new ChecklistItem { Text = "Seal water piping connected and leak-free" },
                        new ChecklistItem { Text = "Cooling water circuit complete and flow confirmed" },
                        new ChecklistItem { Text = "Drainage and dewatering system operational" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "4. Electrical Installation" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 8,
                    Title = "Electrical Checks",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Main power cables routed and connected per single-line diagram" },
                        new ChecklistItem { Text = "Generator terminal box connections verified (phase rotation)" },
                        new ChecklistItem { Text = "Grounding / earthing continuity confirmed" },
                        new ChecklistItem { Text = "Generator IR test repeated on site (>100 MΩ)" },
                        new ChecklistItem { Text = "Protection relay wiring verified — loop check complete" },
                        new ChecklistItem { Text = "Excitation system cabling connected and tested" },
                        new ChecklistItem { Text = "Station auxiliary power available and verified" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 9, Level = 1, Title = "5. Control and Instrumentation" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 10,
                    Title = "C&I Checks",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "SCADA / PLC tags verified — all turbine I/O points mapped" },
                        new ChecklistItem { Text = "Speed sensors calibrated and signal confirmed" },
                        new ChecklistItem { Text = "Pressure transmitters (spiral casing, draft tube) calibrated" },
                        new ChecklistItem { Text = "Vibration sensors mounted and baseline acquired" },
                        new ChecklistItem { Text = "Temperature sensors (bearings, winding) loop-checked" },
                        new ChecklistItem { Text = "Governor PID parameters loaded per specification" },
                        new ChecklistItem { Text = "Emergency shutdown sequence tested (dry)" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 11, Level = 1, Title = "6. Performance Test Results" },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 12,
                    Title = "SAT Measurement Results",
                    Headers = new List<string> { "Parameter", "Unit", "Specified", "Measured", "Pass/Fail" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Shaft alignment offset", "mm", "", "", "" },
                        new List<string> { "Shaft alignment angularity", "mm/m", "", "", "" },
                        new List<string> { "Guide bearing clearance", "mm", "", "", "" },
                        new List<string> { "Vibration — no load", "mm/s", "", "", "" },
                        new List<string> { "Generator IR on site", "MΩ", "", "", "" },
                        new List<string> { "Seal water flow", "L/min", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 13, Level = 1, Title = "7. Non-conformances" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 14, PlainText =
                    "List items that did not pass, agreed corrective actions, and responsible party." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 15, Level = 1, Title = "8. Approval" },
                new SignatureBlock { Id = Guid.NewGuid().ToString(), Order = 16,
                    Title = "SAT Approval Signatures",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Commissioning Engineer", Role = "Contractor" },
                        new SignatureEntry { Name = "Site Manager",            Role = "Owner / Operator" },
                        new SignatureEntry { Name = "Client Representative",   Role = "Project Manager" }
                    }
                }
            }
        };

        // ----- Hydro Turbine: Installation Qualification -----

        private ReportTemplate BuildHydroTurbineIqEN() => new ReportTemplate
        {
            Id          = "hydro-turbine-iq-en",
            Name        = "Hydro Turbine — Installation Qualification",
            Language    = "EN",
            Description = "Detailed installation qualification checklist for all mechanical sub-systems of a hydraulic turbine unit.",
            Category    = "Hydroelectric",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0,
                    Title = "Installation Qualification — Hydraulic Turbine", Subtitle = "IQ Protocol" },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Purpose" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText =
                    "Confirm that every sub-system of the hydraulic turbine unit is installed in accordance " +
                    "with the design drawings, manufacturer's installation manual, and applicable standards " +
                    "(IEC 60193, IEC 60034, IEEE 810)." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Installation Documents" },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 4,
                    Title = "Reference Documents",
                    Headers = new List<string> { "Document Title", "Doc. No.", "Rev.", "Date" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Turbine installation manual", "", "", "" },
                        new List<string> { "Assembly drawings", "", "", "" },
                        new List<string> { "Bearing clearance table", "", "", "" },
                        new List<string> { "Alignment specification", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 2, Title = "2.1 Runner Installation" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 6,
                    Title = "Runner Installation IQ",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Runner received — no damage observed during transport" },
                        new ChecklistItem { Text = "Runner serial number matches packing list and certificate" },
                        new ChecklistItem { Text = "Runner lifting tool certified and properly attached" },
                        new ChecklistItem { Text = "Runner-to-shaft fit (taper or shrink fit) performed per drawing" },
                        new ChecklistItem { Text = "Locking nut/key installed and secured" },
                        new ChecklistItem { Text = "Runner clearance to discharge ring measured — uniform within spec" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 2, Title = "2.2 Shaft and Bearing Installation" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 8,
                    Title = "Shaft and Bearing IQ",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Shaft runout measured at both ends — within specification" },
                        new ChecklistItem { Text = "Lower guide bearing clearance measured and recorded" },
                        new ChecklistItem { Text = "Upper guide bearing clearance measured and recorded" },
                        new ChecklistItem { Text = "Thrust bearing pads inspected — no damage" },
                        new ChecklistItem { Text = "Thrust bearing pre-load / air gap set per specification" },
                        new ChecklistItem { Text = "Oil level in bearing housings set to correct level" },
                        new ChecklistItem { Text = "Oil type matches manufacturer's requirement" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 9, Level = 2, Title = "2.3 Guide Vane and Governor" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 10,
                    Title = "Guide Vane / Governor IQ",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Guide vane pivot pins installed — all pins free to rotate" },
                        new ChecklistItem { Text = "Regulation ring (operating ring) movement smooth — no binding" },
                        new ChecklistItem { Text = "Servomotor stroke matches specified full-open position" },
                        new ChecklistItem { Text = "Wicket gate full-close position creates no gap (leakage check)" },
                        new ChecklistItem { Text = "Governor oil system filled, bled and pressure tested" },
                        new ChecklistItem { Text = "Governor accumulator pre-charge pressure set per spec" },
                        new ChecklistItem { Text = "Feedback potentiometer / encoder calibrated" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 11, Level = 2, Title = "2.4 Seals and Cooling" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 12,
                    Title = "Seals and Auxiliaries IQ",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Shaft seal (mechanical or labyrinth) installed per drawing" },
                        new ChecklistItem { Text = "Seal water supply line connected — flow rate measured" },
                        new ChecklistItem { Text = "Cooling water circuit to generator air coolers filled and leak-free" },
                        new ChecklistItem { Text = "Draft tube access hatches sealed" },
                        new ChecklistItem { Text = "Drainage pumps functional — auto start on high level verified" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 13, Level = 1, Title = "3. Dimensional Records" },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 14,
                    Title = "Critical Dimensions As-Installed",
                    Headers = new List<string> { "Measurement Point", "Unit", "Specified", "As-Found", "As-Left", "Pass/Fail" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Shaft runout — top", "mm", "", "", "", "" },
                        new List<string> { "Shaft runout — bottom", "mm", "", "", "", "" },
                        new List<string> { "Lower guide bearing clearance", "mm", "", "", "", "" },
                        new List<string> { "Upper guide bearing clearance", "mm", "", "", "", "" },
                        new List<string> { "Runner discharge clearance", "mm", "", "", "", "" },
                        new List<string> { "Coupling alignment offset", "mm", "", "", "", "" },
                        new List<string> { "Coupling alignment angle", "mm/m", "", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 15, Level = 1, Title = "4. Deviations" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 16, PlainText =
                    "Record any deviation from the installation specification and the corrective action taken." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 17, Level = 1, Title = "5. Approval" },
                new SignatureBlock { Id = Guid.NewGuid().ToString(), Order = 18,
                    Title = "IQ Approval",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Mechanical Engineer", Role = "Author" },
                        new SignatureEntry { Name = "Site Supervisor",     Role = "Witness" },
                        new SignatureEntry { Name = "Client Inspector",    Role = "Approval" }
                    }
                }
            }
        };

        // ----- Hydro Turbine: First Rotation & No-Load Test -----

        private ReportTemplate BuildHydroFirstRotationEN() => new ReportTemplate
        {
            Id          = "hydro-first-rotation-en",
            Name        = "Hydro Turbine — First Rotation & No-Load Test",
            Language    = "EN",
            Description = "Protocol for the first energization sequence of a hydraulic turbine: pre-rotation checks, controlled first rotation, no-load stability test and baseline data collection.",
            Category    = "Hydroelectric",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0,
                    Title = "First Rotation & No-Load Test — Hydraulic Turbine", Subtitle = "Commissioning Protocol" },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Scope" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText =
                    "This document records all steps and measurements during the first controlled rotation " +
                    "of the turbine-generator unit from rest to rated speed, and confirms stable no-load operation." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Pre-Rotation Checks" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 4,
                    Title = "Pre-Start Checklist",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "IQ sign-off completed and all punch items closed" },
                        new ChecklistItem { Text = "Penstock filled and vented — no trapped air" },
                        new ChecklistItem { Text = "Draft tube fully filled — no air pocket" },
                        new ChecklistItem { Text = "Oil levels confirmed in all bearing housings" },
                        new ChecklistItem { Text = "Seal water flow confirmed before opening penstock gate" },
                        new ChecklistItem { Text = "Cooling water flow confirmed" },
                        new ChecklistItem { Text = "Excitation system in manual / off mode (first rotation un-excited)" },
                        new ChecklistItem { Text = "All personnel clear of rotating parts" },
                        new ChecklistItem { Text = "Emergency stop pushbutton tested and active" },
                        new ChecklistItem { Text = "Data acquisition system armed and recording" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 1, Title = "3. First Rotation Sequence" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 6, PlainText =
                    "Open the inlet valve/gate slowly to approximately 5% wicket gate opening. " +
                    "Verify the runner begins to rotate smoothly. Listen for unusual mechanical noise. " +
                    "Monitor bearing temperatures and vibration continuously." },

                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 7,
                    Title = "Speed Ramp — Observations",
                    Headers = new List<string> { "Speed (% rated)", "Time (h:mm)", "Guide vane (%)", "Vib. — brg. A (mm/s)", "Vib. — brg. B (mm/s)", "Remarks" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "5",   "", "", "", "", "" },
                        new List<string> { "20",  "", "", "", "", "" },
                        new List<string> { "50",  "", "", "", "", "" },
                        new List<string> { "75",  "", "", "", "", "" },
                        new List<string> { "100", "", "", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 8, Level = 1, Title = "4. No-Load Stability Test" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 9, PlainText =
                    "Run the unit at rated speed, no load, for a minimum of 30 minutes. " +
                    "Record all parameters at 5-minute intervals until thermal stabilization." },

                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 10,
                    Title = "No-Load Steady-State Results",
                    Headers = new List<string> { "Parameter", "Unit", "Limit", "t=0 min", "t=15 min", "t=30 min" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Speed",                  "rpm",  "", "", "", "" },
                        new List<string> { "Vibration — guide brg",  "mm/s", "", "", "", "" },
                        new List<string> { "Vibration — thrust brg", "mm/s", "", "", "", "" },
                        new List<string> { "Lower guide brg temp",   "°C",   "", "", "", "" },
                        new List<string> { "Upper guide brg temp",   "°C",   "", "", "", "" },
                        new List<string> { "Thrust bearing temp",    "°C",   "", "", "", "" },
                        new List<string> { "Generator winding temp", "°C",   "", "", "", "" },
                        new List<string> { "Seal water flow",        "L/min","", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 11, Level = 1, Title = "5. Critical Speed and Resonance" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 12,
                    Title = "Resonance Sweep",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Unit passed through all critical speeds without abnormal vibration" },
                        new ChecklistItem { Text = "No structural resonance observed at rated speed" },
                        new ChecklistItem { Text = "Axial thrust within specification at rated speed" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 13, Level = 1, Title = "6. Shutdown and Observations" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 14, PlainText =
                    "Record the normal shutdown sequence, coasting time from rated speed to standstill, " +
                    "and any observations during deceleration." },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 15,
                    Title = "Shutdown Data",
                    Headers = new List<string> { "Parameter", "Unit", "Value", "Remarks" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Coasting time to standstill", "min", "", "" },
                        new List<string> { "Braking method used",         "",    "", "" },
                        new List<string> { "Final bearing temperature",   "°C",  "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 16, Level = 1, Title = "7. Data Acquisition Records" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 17, PlainText =
                    "Attach or reference the DataAcquisition trend capture files recorded during this test. " +
                    "Include vibration, temperature and speed channels." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 18, Level = 1, Title = "8. Non-conformances and Punch List" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 19, PlainText =
                    "List any anomalies observed during first rotation and the agreed corrective actions." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 20, Level = 1, Title = "9. Approval" },
                new SignatureBlock { Id = Guid.NewGuid().ToString(), Order = 21,
                    Title = "First Rotation Approval",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Commissioning Engineer", Role = "Author" },
                        new SignatureEntry { Name = "Site Manager",            Role = "Owner" },
                        new SignatureEntry { Name = "Safety Officer",          Role = "HSE Witness" }
                    }
                }
            }
        };

        // ----- Hydro Turbine: Vibration & Runout Baseline -----

        private ReportTemplate BuildHydroVibrationBaselineEN() => new ReportTemplate
        {
            Id          = "hydro-vibration-baseline-en",
            Name        = "Hydro Turbine — Vibration & Runout Baseline",
            Language    = "EN",
            Description = "Baseline vibration and shaft runout measurement report for a newly commissioned hydraulic turbine. Establishes reference values for future condition monitoring.",
            Category    = "Hydroelectric",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0,
                    Title = "Vibration & Shaft Runout Baseline Report", Subtitle = "Hydraulic Turbine Commissioning" },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Purpose" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText =
                    "Establish reference vibration and shaft runout values at commissioning for use in " +
                    "long-term condition monitoring and trending. Measurements follow ISO 10816-5 " +
                    "(hydraulic machines) and IEC 60994." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Instrumentation" },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 4,
                    Title = "Measurement Instruments",
                    Headers = new List<string> { "Instrument", "Tag / S/N", "Range", "Calibration Date", "Sensor Location" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Vibration transducer (velocity)", "", "", "", "Upper guide bearing — X axis" },
                        new List<string> { "Vibration transducer (velocity)", "", "", "", "Upper guide bearing — Y axis" },
                        new List<string> { "Vibration transducer (velocity)", "", "", "", "Lower guide bearing — X axis" },
                        new List<string> { "Vibration transducer (velocity)", "", "", "", "Lower guide bearing — Y axis" },
                        new List<string> { "Proximity probe (displacement)",  "", "", "", "Shaft — guide bearing level" },
                        new List<string> { "Tachometer / speed sensor",       "", "", "", "Shaft" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 1, Title = "3. Test Conditions" },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 6,
                    Title = "Operating Conditions During Measurement",
                    Headers = new List<string> { "Parameter", "Unit", "Value" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Date / Time",          "",     "" },
                        new List<string> { "Rated speed",          "rpm",  "" },
                        new List<string> { "Net head",             "m",    "" },
                        new List<string> { "Active power (P)",     "MW",   "" },
                        new List<string> { "Reactive power (Q)",   "MVAR", "" },
                        new List<string> { "Guide vane opening",   "%",    "" },
                        new List<string> { "Water temperature",    "°C",   "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "4. Vibration Measurements" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 8, PlainText =
                    "Measurements recorded as RMS velocity (mm/s) per ISO 10816-5. " +
                    "Alarm and trip limits per zone boundaries." },

                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 9,
                    Title = "Vibration Baseline — No Load",
                    Headers = new List<string> { "Location", "Direction", "Broadband RMS (mm/s)", "1× (mm/s)", "ISO Zone", "Alarm limit" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Upper guide bearing", "X (radial)",  "", "", "A", "" },
                        new List<string> { "Upper guide bearing", "Y (radial)",  "", "", "A", "" },
                        new List<string> { "Lower guide bearing", "X (radial)",  "", "", "A", "" },
                        new List<string> { "Lower guide bearing", "Y (radial)",  "", "", "A", "" },
                        new List<string> { "Thrust bearing",      "Axial",       "", "", "A", "" }
                    }
                },

                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 10,
                    Title = "Vibration Baseline — Full Load",
                    Headers = new List<string> { "Location", "Direction", "Broadband RMS (mm/s)", "1× (mm/s)", "ISO Zone", "Alarm limit" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Upper guide bearing", "X (radial)", "", "", "", "" },
                        new List<string> { "Upper guide bearing", "Y (radial)", "", "", "", "" },
                        new List<string> { "Lower guide bearing", "X (radial)", "", "", "", "" },
                        new List<string> { "Lower guide bearing", "Y (radial)", "", "", "", "" },
                        new List<string> { "Thrust bearing",      "Axial",      "", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 11, Level = 1, Title = "5. Shaft Runout (Proximity Probes)" },
                new StatisticsTableBlock { Id = Guid.NewGuid().ToString(), Order = 12,
                    Title = "Shaft Runout Baseline",
                    Headers = new List<string> { "Measurement Point", "Direction", "Peak-Peak (µm)", "1× amplitude (µm)", "Phase (°)", "Limit (µm)" },
                    Rows = new List<List<string>>
                    {
                        new List<string> { "Guide bearing level", "X", "", "", "", "" },
                        new List<string> { "Guide bearing level", "Y", "", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 13, Level = 1, Title = "6. Frequency Spectrum" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 14, PlainText =
                    "Attach the FFT spectrum plots exported from the DataAcquisition system for " +
                    "each sensor location. Identify dominant frequency components (1×, 2×, " +
                    "runner vane passing frequency, etc.)." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 15, Level = 1, Title = "7. Trend Chart" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 16, PlainText =
                    "Attach trend captures from DataAcquisition showing vibration levels over the full test period. " +
                    "Reference: [insert file name]." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 17, Level = 1, Title = "8. Analysis and Remarks" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 18, PlainText =
                    "All measured values are within ISO Zone A (new machines in good condition). " +
                    "No anomalous frequency components observed. Baseline values are suitable as " +
                    "reference for predictive maintenance." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 19, Level = 1, Title = "9. Condition Monitoring Recommendations" },
                new ChecklistBlock { Id = Guid.NewGuid().ToString(), Order = 20,
                    Title = "Monitoring Setup",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Alarm threshold set at 150% of baseline broadband RMS" },
                        new ChecklistItem { Text = "Trip threshold set per IEC 60994 Zone C boundary" },
                        new ChecklistItem { Text = "Trending interval defined in CMMS" },
                        new ChecklistItem { Text = "Next scheduled vibration check noted in maintenance plan" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 21, Level = 1, Title = "10. Approval" },
                new SignatureBlock { Id = Guid.NewGuid().ToString(), Order = 22,
                    Title = "Report Approval",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Commissioning Engineer", Role = "Author" },
                        new SignatureEntry { Name = "Asset Owner",            Role = "Approval" }
                    }
                }
            }
        };

        // ----- Mechanical Test Report (French) -----

        private ReportTemplate BuildMechanicalTestFR() => new ReportTemplate
        {
            Id          = "mechanical-test-fr",
            Name        = "Rapport d'essai mécanique",
            Language    = "FR",
            Description = "Rapport d'essai mécanique standard comprenant les sections configuration, instrumentation, résultats et analyse.",
            Category    = "Engineering",
            DefaultBlocks = new List<ReportBlock>
            {
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 0, Level = 1, Title = "Introduction" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 1, PlainText = "Décrire l'objectif de cet essai..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 2, Level = 1, Title = "Conditions d'essai" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 2, Title = "Configuration de l'essai" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 4, PlainText = "Décrire le montage expérimental..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 2, Title = "Instrumentation" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 6, Level = 1, Title = "Résultats" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "Analyse" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 8, PlainText = "Analyser et interpréter les résultats..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 9, Level = 1, Title = "Conclusion" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 10, PlainText = "Résumer les principales conclusions..." }
            }
        };

        // ----- Rapport de qualification (French) -----

        private ReportTemplate BuildQualificationFR() => new ReportTemplate
        {
            Id          = "qualification-fr",
            Name        = "Rapport de qualification",
            Language    = "FR",
            Description = "Rapport de qualification couvrant le périmètre, la procédure, les mesures, les résultats et les critères d'acceptation.",
            Category    = "Quality",
            DefaultBlocks = new List<ReportBlock>
            {
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 0, Level = 1, Title = "Périmètre" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 1, PlainText = "Définir le périmètre de cette qualification..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 2, Level = 1, Title = "Documents de référence" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "Procédure d'essai" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 4, Level = 2, Title = "Configuration" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 2, Title = "Mesures" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 6, Level = 1, Title = "Résultats" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "Critères d'acceptation" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 8, Level = 1, Title = "Conclusion" }
            }
        };

        // ----- Synthèse client (French) -----

        private ReportTemplate BuildClientSummaryFR() => new ReportTemplate
        {
            Id          = "client-summary-fr",
            Name        = "Synthèse client",
            Language    = "FR",
            Description = "Synthèse destinée au client, comprenant un résumé exécutif, les points clés et les recommandations.",
            Category    = "Client",
            DefaultBlocks = new List<ReportBlock>
            {
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 0, Level = 1, Title = "Résumé exécutif" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 1, PlainText = "Fournir une vue d'ensemble du projet et des conclusions..." },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 2, Level = 1, Title = "Points clés" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "Recommandations" }
            }
        };

        // ----- FAT (English) -----

        private ReportTemplate BuildFatEN() => new ReportTemplate
        {
            Id          = "fat-en",
            Name        = "FAT — Factory Acceptance Test",
            Language    = "EN",
            Description = "Factory Acceptance Test protocol with functional checks, safety checks and approval signatures.",
            Category    = "Quality",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0, Title = "Factory Acceptance Test", Subtitle = "FAT Protocol" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Scope and Objectives" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText = "Define the equipment and functions to be tested at the factory." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Reference Documents" },
                new StatisticsTableBlock
                {
                    Id      = Guid.NewGuid().ToString(), Order = 4,
                    Title   = "Reference Documents",
                    Headers = new List<string> { "Document", "Reference", "Revision" },
                    Rows    = new List<List<string>> { new List<string> { "Specification", "", "" }, new List<string> { "P&ID", "", "" } }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 1, Title = "3. Equipment Under Test" },
                new StatisticsTableBlock
                {
                    Id      = Guid.NewGuid().ToString(), Order = 6,
                    Title   = "Equipment List",
                    Headers = new List<string> { "Tag", "Description", "Serial No.", "Range" },
                    Rows    = new List<List<string>> { new List<string> { "", "", "", "" } }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "4. Functional Checks" },
                new ChecklistBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 8, Title = "Functional Verification",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Power-up sequence verified" },
                        new ChecklistItem { Text = "I/O mapping confirmed" },
                        new ChecklistItem { Text = "Signal conditioning checked" },
                        new ChecklistItem { Text = "Communication links tested" },
                        new ChecklistItem { Text = "Alarm setpoints verified" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 9, Level = 1, Title = "5. Safety Checks" },
                new ChecklistBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 10, Title = "Safety Verification",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Emergency stop tested" },
                        new ChecklistItem { Text = "Overvoltage protection active" },
                        new ChecklistItem { Text = "Grounding continuity confirmed" },
                        new ChecklistItem { Text = "Safety interlocks verified" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 11, Level = 1, Title = "6. Results and Non-conformances" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 12, PlainText = "Record any deviations, non-conformances and corrective actions." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 13, Level = 1, Title = "7. Conclusion" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 14, PlainText = "State the overall FAT result: PASS / FAIL / CONDITIONAL PASS." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 15, Level = 1, Title = "8. Approval" },
                new SignatureBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 16, Title = "Approval Signatures",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Supplier representative", Role = "Engineer" },
                        new SignatureEntry { Name = "Client representative",   Role = "Responsible" }
                    }
                }
            }
        };

        // ----- SAT (English) -----

        private ReportTemplate BuildSatEN() => new ReportTemplate
        {
            Id          = "sat-en",
            Name        = "SAT — Site Acceptance Test",
            Language    = "EN",
            Description = "Site Acceptance Test protocol performed on-site after installation.",
            Category    = "Quality",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0, Title = "Site Acceptance Test", Subtitle = "SAT Protocol" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Scope" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText = "Define the scope of the SAT at site." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Installation Verification" },
                new ChecklistBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 4, Title = "Installation Checks",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Equipment location matches drawings" },
                        new ChecklistItem { Text = "Cabling and wiring verified" },
                        new ChecklistItem { Text = "Earthing and bonding confirmed" },
                        new ChecklistItem { Text = "Cable routing and segregation checked" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 1, Title = "3. Functional Tests at Site" },
                new ChecklistBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 6, Title = "Site Functional Checks",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Loop checks completed" },
                        new ChecklistItem { Text = "SCADA/DCS tag mapping verified" },
                        new ChecklistItem { Text = "Alarm and trip functions tested" },
                        new ChecklistItem { Text = "Communication with control room confirmed" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "4. Performance Results" },
                new StatisticsTableBlock
                {
                    Id      = Guid.NewGuid().ToString(), Order = 8,
                    Title   = "Measurement Results",
                    Headers = new List<string> { "Tag", "Expected", "Measured", "Pass/Fail" },
                    Rows    = new List<List<string>> { new List<string> { "", "", "", "" } }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 9, Level = 1, Title = "5. Non-conformances" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 10, PlainText = "List any deficiencies found and corrective actions taken." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 11, Level = 1, Title = "6. Approval" },
                new SignatureBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 12, Title = "Approval Signatures",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Commissioning Engineer", Role = "Supplier" },
                        new SignatureEntry { Name = "Site Manager",           Role = "Client" }
                    }
                }
            }
        };

        // ----- IQ (English) -----

        private ReportTemplate BuildIqEN() => new ReportTemplate
        {
            Id          = "iq-en",
            Name        = "IQ — Installation Qualification",
            Language    = "EN",
            Description = "Installation Qualification document verifying that equipment is installed correctly per design specifications.",
            Category    = "Quality",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0, Title = "Installation Qualification", Subtitle = "IQ Protocol" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Purpose" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText = "Confirm that the equipment is installed in accordance with design specifications and manufacturer recommendations." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Equipment Identification" },
                new StatisticsTableBlock
                {
                    Id      = Guid.NewGuid().ToString(), Order = 4,
                    Title   = "Equipment Details",
                    Headers = new List<string> { "Item", "Description", "Model", "Serial No.", "Asset No." },
                    Rows    = new List<List<string>> { new List<string> { "", "", "", "", "" } }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 1, Title = "3. Installation Checks" },
                new ChecklistBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 6, Title = "IQ Checklist",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Equipment received per purchase order" },
                        new ChecklistItem { Text = "Physical inspection — no damage" },
                        new ChecklistItem { Text = "Installed in designated location" },
                        new ChecklistItem { Text = "Environmental conditions within specification" },
                        new ChecklistItem { Text = "Utilities (power, air, etc.) connected and verified" },
                        new ChecklistItem { Text = "Manufacturer's installation guide followed" },
                        new ChecklistItem { Text = "Calibration certificates available and in-date" },
                        new ChecklistItem { Text = "Software/firmware version documented" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "4. Deviations" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 8, PlainText = "Document any deviations from the installation specification." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 9, Level = 1, Title = "5. Approval" },
                new SignatureBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 10, Title = "IQ Approval",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Validation Engineer", Role = "Author" },
                        new SignatureEntry { Name = "Quality Manager",     Role = "Reviewer" }
                    }
                }
            }
        };

        // ----- OQ (English) -----

        private ReportTemplate BuildOqEN() => new ReportTemplate
        {
            Id          = "oq-en",
            Name        = "OQ — Operational Qualification",
            Language    = "EN",
            Description = "Operational Qualification verifying that equipment operates correctly within defined operational ranges.",
            Category    = "Quality",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0, Title = "Operational Qualification", Subtitle = "OQ Protocol" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Purpose" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText = "Demonstrate that the equipment operates as intended within defined operational ranges." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Acceptance Criteria" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 4, PlainText = "Define pass/fail criteria for each test." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 1, Title = "3. Operational Tests" },
                new ChecklistBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 6, Title = "Operational Checks",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Start-up and shutdown sequence verified" },
                        new ChecklistItem { Text = "Normal operating range tested" },
                        new ChecklistItem { Text = "Alarm setpoints confirmed" },
                        new ChecklistItem { Text = "Safety interlock functions verified" },
                        new ChecklistItem { Text = "Data logging and reporting verified" },
                        new ChecklistItem { Text = "Operator interface / HMI tested" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "4. Test Results" },
                new StatisticsTableBlock
                {
                    Id      = Guid.NewGuid().ToString(), Order = 8,
                    Title   = "OQ Results Summary",
                    Headers = new List<string> { "Test ID", "Description", "Expected", "Result", "Pass/Fail" },
                    Rows    = new List<List<string>> { new List<string> { "", "", "", "", "" } }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 9, Level = 1, Title = "5. Deviations" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 10, PlainText = "List deviations and corrective actions." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 11, Level = 1, Title = "6. Approval" },
                new SignatureBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 12, Title = "OQ Approval",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Validation Engineer", Role = "Author" },
                        new SignatureEntry { Name = "Quality Manager",     Role = "Reviewer" }
                    }
                }
            }
        };

        // ----- PQ (English) -----

        private ReportTemplate BuildPqEN() => new ReportTemplate
        {
            Id          = "pq-en",
            Name        = "PQ — Performance Qualification",
            Language    = "EN",
            Description = "Performance Qualification proving that equipment consistently performs within specifications under real process conditions.",
            Category    = "Quality",
            DefaultBlocks = new List<ReportBlock>
            {
                new CoverPageBlock { Id = Guid.NewGuid().ToString(), Order = 0, Title = "Performance Qualification", Subtitle = "PQ Protocol" },
                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 1, Level = 1, Title = "1. Purpose" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 2, PlainText = "Demonstrate consistent performance under actual process conditions." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 3, Level = 1, Title = "2. Test Conditions" },
                new StatisticsTableBlock
                {
                    Id      = Guid.NewGuid().ToString(), Order = 4,
                    Title   = "Process Conditions",
                    Headers = new List<string> { "Parameter", "Specification", "Unit" },
                    Rows    = new List<List<string>> { new List<string> { "", "", "" } }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 5, Level = 1, Title = "3. Performance Checks" },
                new ChecklistBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 6, Title = "PQ Checklist",
                    Items = new List<ChecklistItem>
                    {
                        new ChecklistItem { Text = "Process running under normal conditions" },
                        new ChecklistItem { Text = "Measurement repeatability confirmed over 3 runs" },
                        new ChecklistItem { Text = "Accuracy within specification limits" },
                        new ChecklistItem { Text = "Long-term stability verified" },
                        new ChecklistItem { Text = "Environmental influence documented" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 7, Level = 1, Title = "4. Results" },
                new StatisticsTableBlock
                {
                    Id      = Guid.NewGuid().ToString(), Order = 8,
                    Title   = "Performance Results",
                    Headers = new List<string> { "Run", "Parameter", "Measured", "Specification", "Pass/Fail" },
                    Rows    = new List<List<string>>
                    {
                        new List<string> { "1", "", "", "", "" },
                        new List<string> { "2", "", "", "", "" },
                        new List<string> { "3", "", "", "", "" }
                    }
                },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 9, Level = 1, Title = "5. Conclusion" },
                new TextBlock { Id = Guid.NewGuid().ToString(), Order = 10, PlainText = "State the overall PQ outcome and whether the equipment is qualified for routine use." },

                new SectionHeaderBlock { Id = Guid.NewGuid().ToString(), Order = 11, Level = 1, Title = "6. Approval" },
                new SignatureBlock
                {
                    Id    = Guid.NewGuid().ToString(), Order = 12, Title = "PQ Approval",
                    Entries = new List<SignatureEntry>
                    {
                        new SignatureEntry { Name = "Validation Engineer", Role = "Author" },
                        new SignatureEntry { Name = "Quality Manager",     Role = "Reviewer" },
                        new SignatureEntry { Name = "Site Director",       Role = "Approver" }
                    }
                }
            }
        };
    }
}
