/*
 * Builds the content offered by the landing-page editor: the template gallery, a default section
 * or element for each palette entry, and a migration of older flat section fields into elements.
 * The public factories call private section builders such as Header, Features and Contact. These
 * call element builders such as Text, Button, Image and Grid, and everything ends in NewSub, Field
 * and Number. Every element is created with its full set of editable fields, each with a default
 * and, for dropdowns, its options. Templates link buttons and menus to sections through anchor ids
 * set with WithTrackingId, and multi-page templates link pages through slugs.
 */
using Evnobex.Components.Controls;

namespace Evnobex.Components.Tools;

/// <summary>
/// The built-in templates and the factories for new sections and elements. Every call builds new
/// objects with new ids, so callers may change what they get.
/// </summary>
public static class LandingPageTemplates
{
    /// <summary>
    /// These option lists are shared by many dropdown fields. Field copies them into each field's
    /// own list, so changing one field's options never touches these arrays or any other field.
    /// </summary>
    private static readonly string[] Alignments = ["Left", "Center", "Right"];
    /// <summary>
    /// Boolean dropdowns store their value as the text "False" or "True", in that option order.
    /// Every element builder starts them at "False".
    /// </summary>
    private static readonly string[] FalseTrue = ["False", "True"];

    /// <summary>The built-in templates: six pages (one of them multi-page) and two popups.</summary>
    public static List<LandingPageTemplate> GetAll() =>
    [
        BusinessLanding(),
        ProductShowcase(),
        Portfolio(),
        Minimal(),
        Recruitment(),
        Presentation(),
        EmptyPopup(),
        GdprPopup(),
    ];

    // ── Section factories (default content) ─────────────────────────────────────

    public static LandingPageSection CreateHeaderSection(int order) =>
        Header(order, "Build a landing page in minutes",
            "Pick a template, edit the text where it stands and publish a fast, standalone page.",
            "Get Started", "#features");

    /// <summary>
    /// The heading is kept in a section field, while the three cards become FeatureCard elements
    /// with orders 0 to 2.
    /// </summary>
    public static LandingPageSection CreateFeaturesSection(int order) =>
        Features(order, "Features",
            ("Fast to build", "Start from a template and change text, images and colours directly on the page."),
            ("Yours to keep", "Export plain HTML and CSS that run on any web server, no build step needed."),
            ("Ready for every screen", "Sections reflow for phones and tablets, and the menu folds into a compact bar."));

    /// <summary>
    /// label names the section in the editor. The single text element inside is always labelled
    /// "Content" and left aligned.
    /// </summary>
    public static LandingPageSection CreateContentSection(int order, string label) =>
        Content(order, label, "Content",
            "<h2>Tell your story</h2><p>Explain what you offer, who it is for and why it matters. Short paragraphs and concrete examples keep readers on the page.</p>");

    /// <summary>
    /// The picture is an inline SVG data URL, so a new section shows an image without any network
    /// access. The image starts on the left.
    /// </summary>
    public static LandingPageSection CreateImageTextSection(int order) =>
        ImageText(order, Picture("Your product", "#0d6efd", "#6610f2"), "Your product",
            "<h2>See it in action</h2>",
            "<p>Show a screenshot or photo next to a short explanation. Switch the image to the other side with the Image Position field.</p>",
            "Learn more", "Left");

    /// <summary>
    /// Each quote becomes a TestimonialCard whose label and author are both the person's line, so
    /// the editor lists the cards by author.
    /// </summary>
    public static LandingPageSection CreateTestimonialsSection(int order) =>
        Testimonials(order, "What our customers say",
            ("We launched our spring campaign page in an afternoon instead of a week.", "Maria Lopez, Marketing Lead"),
            ("The exported page loads instantly and our visitors notice it.", "Daniel Kim, Founder"),
            ("Finally a page builder our designers and developers both like.", "Sophie Martin, Product Manager"));

    /// <summary>
    /// Each tier's features string holds one feature per line, separated by \n. For example, the
    /// middle tier has four lines and so four features.
    /// </summary>
    public static LandingPageSection CreatePricingSection(int order) =>
        Pricing(order, "Pricing",
            ("Starter", "$9 / month", "1 project\n5 pages\nHTML export"),
            ("Pro", "$29 / month", "10 projects\nUnlimited pages\nHTML and ZIP export\nCustom domains"),
            ("Enterprise", "Custom", "Unlimited projects\nSingle sign-on\nPriority support"));

    /// <summary>
    /// The address goes into both a mailto link in the text and the button's URL. These are
    /// separate fields, so editing one leaves the other as it was.
    /// </summary>
    public static LandingPageSection CreateContactSection(int order) =>
        Contact(order, "Get in touch",
            "Questions, feedback or a project in mind? We answer every message within one working day.",
            "hello@example.com");

    public static LandingPageSection CreateFooterSection(int order) => Footer(order, "Your Company");

    /// <summary>
    /// Unlike the other sections, a Custom section keeps its content in one RichText field named
    /// body rather than in elements. It is also the fallback for every palette type that
    /// CreateSectionFromType does not list.
    /// </summary>
    public static LandingPageSection CreateCustomSection(int order)
    {
        var section = NewSection(order, LandingPageSectionType.Custom);
        section.Fields.Add(Field("body", "Body", LandingPageFieldType.RichText,
            "<div style=\"padding:24px;text-align:center\"><h2>Custom HTML</h2><p>Anything written here is shown as it is.</p></div>"));
        return section;
    }

    /// <summary>
    /// The slides get orders 0 to 2 in the order given. Default carousel settings are used here,
    /// while the templates pass their own.
    /// </summary>
    public static LandingPageSection CreateCarouselSection(int order) =>
        Carousel(order, "Gallery", new LandingPageCarouselSettings(),
            CreateCarouselItem(0, Picture("Design", "#0d6efd", "#20c997"), "Design the page", "Design"),
            CreateCarouselItem(1, Picture("Preview", "#6f42c1", "#d63384"), "Preview it on every device", "Preview"),
            CreateCarouselItem(2, Picture("Publish", "#fd7e14", "#ffc107"), "Publish it as plain HTML", "Publish"));

    /// <summary>A carousel slide showing an image with a caption.</summary>
    public static LandingPageSubComponent CreateCarouselItem(int order, string imageUrl, string caption, string altText) =>
        NewSub(order, "CarouselItem", "Slide",
            Field("imageUrl", "Image URL", LandingPageFieldType.Image, imageUrl),
            Field("altText", "Alt Text", LandingPageFieldType.PlainText, altText),
            Field("caption", "Caption", LandingPageFieldType.PlainText, caption),
            Field("linked_page_slug", "Linked Page", LandingPageFieldType.PlainText, ""));

    /// <summary>A new section of a palette type; element types give a Custom section.</summary>
    public static LandingPageSection CreateSectionFromType(LandingPageComponentType type, int order) => type switch
    {
        LandingPageComponentType.Header => CreateHeaderSection(order),
        LandingPageComponentType.Features => CreateFeaturesSection(order),
        LandingPageComponentType.Content => CreateContentSection(order, "Content"),
        LandingPageComponentType.ImageText => CreateImageTextSection(order),
        LandingPageComponentType.Testimonials => CreateTestimonialsSection(order),
        LandingPageComponentType.Pricing => CreatePricingSection(order),
        LandingPageComponentType.Contact => CreateContactSection(order),
        LandingPageComponentType.Footer => CreateFooterSection(order),
        LandingPageComponentType.Carousel => CreateCarouselSection(order),
        _ => CreateCustomSection(order),
    };

    /// <summary>A new element of a palette type; section types give a text block.</summary>
    public static LandingPageSubComponent CreateSubComponentFromType(LandingPageComponentType type, int order) => type switch
    {
        LandingPageComponentType.Button => Button(order, "Click Here", "External", "https://"),
        LandingPageComponentType.Image => Image(order, "Image", "", ""),
        LandingPageComponentType.Grid => Grid(order, 2, 1),
        LandingPageComponentType.FeatureCard => FeatureCard(order, "Feature", "Feature", "Describe this feature in a sentence or two."),
        LandingPageComponentType.TestimonialCard => TestimonialCard(order, "Author Name", "Write what the customer said.", "Author Name"),
        LandingPageComponentType.PricingTier => PricingTier(order, "Plan", "Plan", "$0 / month", "First feature\nSecond feature"),
        LandingPageComponentType.CarouselItem => CreateCarouselItem(order, "", "", ""),
        _ => Text(order, "Text Block", "<p>Write your text here.</p>"),
    };

    /// <summary>
    /// Turns the flat text and image fields of an older Header, Content, Image-and-text, Contact or
    /// Footer section into Text and Image elements, which is what those sections render. Sections
    /// that already have elements, and the other types, are left as they are.
    /// </summary>
    public static void MigrateFlatFieldsToSubComponents(LandingPageSection section)
    {
        // Any existing element means the section was already built with elements or already
        // migrated, so a second call changes nothing.
        if (section.SubComponents.Count > 0) return;
        // Only the five types listed here are converted. Features, Testimonials, Pricing, Carousel
        // and Custom sections keep their fields untouched.
        if (section.SectionType is not (LandingPageSectionType.Header or LandingPageSectionType.Content
            or LandingPageSectionType.ImageText or LandingPageSectionType.Contact or LandingPageSectionType.Footer))
            return;

        // A Header's title becomes an h1 and every other type's title an h2, matching the tags
        // used by the Header builder and by the other section builders.
        var headingTag = section.SectionType == LandingPageSectionType.Header ? "h1" : "h2";
        // The loop runs over a snapshot because matching fields are removed from section.Fields
        // inside it, which would otherwise invalidate the enumerator.
        foreach (var field in section.Fields.ToList())
        {
            // A new element's order is the number of elements added so far, so elements follow the
            // field order. For example, title "Hi", subtitle "" and imageUrl "a.png" give Heading
            // at order 0 and Image at order 1, with no Description.
            LandingPageSubComponent? sub = field.Key switch
            {
                "title" or "heading" => Text(section.SubComponents.Count, "Heading", AsHtml(field.Value, headingTag)),
                "subtitle" or "description" or "body" or "content" or "text" =>
                    Text(section.SubComponents.Count, "Description", AsHtml(field.Value, "p")),
                "imageUrl" or "image" or "src" => Image(section.SubComponents.Count, "Image", field.Value, ""),
                _ => null,
            };
            // Fields with any other key, such as layout, stay on the section and produce no
            // element.
            if (sub == null) continue;
            // A matched field is always removed, but an element is added only when the value has
            // non-blank text, so empty fields simply disappear.
            section.Fields.Remove(field);
            if (!string.IsNullOrWhiteSpace(field.Value)) section.SubComponents.Add(sub);
        }
    }

    /// <summary>Text that is already HTML stays; plain text is HTML-encoded into the tag.</summary>
    private static string AsHtml(string value, string tag) =>
        value.TrimStart().StartsWith('<') ? value : $"<{tag}>{System.Net.WebUtility.HtmlEncode(value)}</{tag}>";

    // ── Templates ────────────────────────────────────────────────────────────────

    private static LandingPageTemplate BusinessLanding() => Page("business-landing", "Business landing",
        "Hero, features, image and text, testimonials, pricing, contact and footer for a company or service.",
        Header(0, "Grow your business with Northwind",
            "Northwind keeps orders, stock and invoices in one place, so your team spends its time on customers.",
            "Start free trial", "#pricing", "#eef4ff"),
        WithTrackingId("features", Features(1, "Why teams choose Northwind",
            ("All orders in one view", "Web shop, phone and marketplace orders arrive in one list, ready to ship."),
            ("Stock that stays right", "Every sale and delivery updates stock levels immediately, across all locations."),
            ("Invoices in one click", "Create, send and track invoices straight from an order."))),
        ImageText(2, Picture("Dashboard", "#0d6efd", "#0dcaf0"), "Northwind dashboard",
            "<h2>Everything at a glance</h2>",
            "<p>The dashboard shows today's orders, low stock and unpaid invoices. Click any number to see the details behind it.</p>",
            "See the dashboard", "Right"),
        Testimonials(3, "What our customers say",
            ("We cut our order handling time in half within the first month.", "Anna Berg, Operations Manager"),
            ("Stock counts finally match what is on the shelves.", "Tom Walsh, Store Owner"),
            ("Setup took one afternoon and support answered every question.", "Lina Costa, Finance Lead")),
        WithTrackingId("pricing", Pricing(4, "Simple pricing",
            ("Starter", "$19 / month", "1 location\n500 orders a month\nEmail support"),
            ("Business", "$49 / month", "3 locations\nUnlimited orders\nInvoicing\nPhone support"),
            ("Enterprise", "Custom", "Unlimited locations\nDedicated manager\nCustom integrations"))),
        WithTrackingId("contact", Contact(5, "Talk to our team", "Book a 20-minute demo or ask us anything about Northwind.", "sales@northwind.example")),
        Footer(6, "Northwind"));

    /// <summary>
    /// This template has four feature cards instead of three and a carousel that plays on its own.
    /// The hero button jumps to the section tagged pricing.
    /// </summary>
    private static LandingPageTemplate ProductShowcase() => Page("product-showcase", "Product showcase",
        "Launch a product: hero, feature highlights, a screenshot carousel and pricing tiers.",
        Header(0, "Meet Lumen, the desk lamp that follows your day",
            "Lumen shifts from cool daylight in the morning to warm light in the evening, all by itself.",
            "Pre-order now", "#pricing", "#1a1a2e"),
        Features(1, "Made for long working days",
            ("Circadian light", "Colour temperature follows the time of day, from 6500 K to 2700 K."),
            ("Flicker free", "A constant-current driver keeps the light steady and easy on the eyes."),
            ("USB-C charging", "Charge your phone from the base while you work."),
            ("Quiet touch controls", "Slide to dim, tap to switch scenes, hold to save a favourite.")),
        Carousel(2, "A closer look", new LandingPageCarouselSettings { AutoPlay = true },
            CreateCarouselItem(0, Picture("Morning light", "#74c0fc", "#e7f5ff"), "Cool light to start the day", "Lamp in cool morning light"),
            CreateCarouselItem(1, Picture("Evening light", "#fd7e14", "#ffe8cc"), "Warm light for the evening", "Lamp in warm evening light"),
            CreateCarouselItem(2, Picture("Touch controls", "#343a40", "#868e96"), "Controls under your fingertips", "Close-up of the touch controls")),
        WithTrackingId("pricing", Pricing(3, "Choose your Lumen",
            ("Lumen", "$89", "Adaptive light\nTouch controls\n2-year warranty"),
            ("Lumen Pro", "$129", "Everything in Lumen\nUSB-C charging base\nApp control\n3-year warranty"),
            ("Lumen for teams", "From 10 lamps", "Volume pricing\nCentral management\nInvoice payment"))),
        Footer(4, "Lumen Lighting"));

    /// <summary>
    /// The hero button points at "#work", the anchor set on the selected-work Features section
    /// further down.
    /// </summary>
    private static LandingPageTemplate Portfolio() => Page("portfolio", "Portfolio",
        "Show your work: an introduction, selected projects, a gallery and a contact section.",
        Header(0, "Hi, I'm Jamie Rivera",
            "Brand and web designer. I help small companies look as good as the work they do.",
            "See my work", "#work", "#f8f9fa"),
        Content(1, "About", "Content",
            "<h2>About me</h2><p>For ten years I have designed logos, websites and packaging for bakeries, architects, start-ups and non-profits. I work closely with each client, from the first sketch to the final files.</p>"),
        WithTrackingId("work", Features(2, "Selected work",
            ("Harbour Bakery", "A warm, hand-drawn identity and a website that sells out the weekend bread in advance."),
            ("Studio Forma", "A calm, grid-based site that lets an architect's photography speak."),
            ("Green Route", "A bold campaign that doubled volunteer sign-ups for a city cycling charity."))),
        Carousel(3, "Gallery", new LandingPageCarouselSettings(),
            CreateCarouselItem(0, Picture("Harbour Bakery", "#ffd166", "#fd7e14"), "Harbour Bakery, identity", "Harbour Bakery logo and packaging"),
            CreateCarouselItem(1, Picture("Studio Forma", "#495057", "#adb5bd"), "Studio Forma, website", "Studio Forma website on a laptop"),
            CreateCarouselItem(2, Picture("Green Route", "#2b8a3e", "#8ce99a"), "Green Route, campaign", "Green Route campaign posters")),
        WithTrackingId("contact", Contact(4, "Let's work together", "Tell me about your project and your timeline.", "jamie@rivera.example")),
        Footer(5, "Jamie Rivera Design"));

    /// <summary>
    /// Three sections only. The hero button scrolls to the Content section tagged details.
    /// </summary>
    private static LandingPageTemplate Minimal() => Page("minimal", "Minimal",
        "A single column of text with a headline and a call to action.",
        Header(0, "One idea, clearly told",
            "A short page for an announcement, an event or a single offer.",
            "Read more", "#details", "#ffffff"),
        WithTrackingId("details", Content(1, "Content", "Content",
            "<h2>What it is</h2><p>Say in two or three sentences what you offer and who it is for.</p><h2>Why it matters</h2><p>Give the one reason a visitor should act today, and point them to the button below.</p>")),
        Footer(2, "Your Company"));

    /// <summary>
    /// The open-roles section is built before the page because its grid needs cell elements that
    /// refer to the grid's id.
    /// </summary>
    private static LandingPageTemplate Recruitment()
    {
        // Content puts the "Open roles" heading at order 0. The anchor id open-roles is what the
        // hero button links to.
        var roles = WithTrackingId("open-roles", Content(2, "Open roles", "Heading", "<h2>Open roles</h2>"));
        // Two columns by two rows gives four cells, one per job below. The grid itself takes order
        // 1, after the heading.
        var grid = Grid(1, 2, 2);
        // The grid goes into the flat element list before its cell elements. The cell elements are
        // tied to it through ParentSubComponentId instead of being nested inside it, and
        // LpRemoveSubComponentCommand uses that same link to delete them along with the grid.
        roles.SubComponents.Add(grid);
        (string Title, string Details, string Slug)[] jobs =
        [
            ("Senior Backend Engineer", "Remote (EU) · Full-time · .NET and PostgreSQL", "senior-backend-engineer"),
            ("Product Designer", "Berlin or remote · Full-time · Design systems", "product-designer"),
            ("Customer Success Manager", "Lisbon · Full-time · English and Portuguese", "customer-success-manager"),
            ("Data Analyst", "Remote (EU) · Part-time · SQL and Python", "data-analyst"),
        ];
        // Orders continue after the grid, and each job takes two. Cell 0 gets 2 and 3, cell 1 gets
        // 4 and 5, and the last button ends at 9.
        var order = 2;
        for (var cell = 0; cell < jobs.Length; cell++)
        {
            // The job title is both the element's label in the editor and the h3 inside its HTML,
            // with the details as a paragraph under it.
            var text = Text(order++, jobs[cell].Title, $"<h3>{jobs[cell].Title}</h3><p>{jobs[cell].Details}</p>");
            // Each apply link ends with the job's slug, so every button leads to its own posting.
            var apply = Button(order++, "Apply", "External", $"https://jobs.example.com/brightpath/{jobs[cell].Slug}");
            foreach (var item in new[] { text, apply })
            {
                item.ParentSubComponentId = grid.Id;
                // The cell index equals the job index, 0 to 3, filling the grid's four cells in
                // order. A job's text and its button share one cell.
                item.CellIndex = cell;
                roles.SubComponents.Add(item);
            }
        }

        // The sections keep the orders given: header 0, features 1, roles 2, testimonials 3,
        // contact 4 and footer 5.
        return Page("recruitment", "Recruitment",
            "Hire people: why work here, open roles with apply buttons, team quotes and a way in for everyone else.",
            Header(0, "We're hiring people who care about craft",
                "BrightPath builds the software 2,000 schools use to plan lessons. Help us make teachers' days easier.",
                "See open roles", "#open-roles", "#0b3d91"),
            Features(1, "Why work at BrightPath",
                ("Work that matters", "Every release reaches teachers and students the next morning."),
                ("Grow with us", "A yearly learning budget of €1,500 and time to use it."),
                ("Flexible by default", "Work from home, from one of our offices, or both."),
                ("Fair pay", "Salary bands are published inside the company and reviewed every year.")),
            roles,
            Testimonials(3, "From our team",
                ("I shipped my first feature in my second week, with a mentor next to me the whole way.", "Priya, Backend Engineer"),
                ("Nobody here asks where you work from, only what you learned this week.", "Marco, Product Designer")),
            Contact(4, "Don't see your role?",
                "Send us a short note about what you do best. We read every message.", "jobs@brightpath.example"),
            Footer(5, "BrightPath"));
    }

    /// <summary>An overview page whose carousel shows three slide pages; the slides borrow its top menu.</summary>
    private static LandingPageTemplate Presentation()
    {
        (string Title, string Slug, string Html)[] slides =
        [
            ("The problem", "slide-problem",
                "<h2>The problem</h2><ul><li>Teams spend four hours a week copying data between tools.</li><li>Reports are out of date by the time they are read.</li><li>Nobody trusts the numbers.</li></ul>"),
            ("Our solution", "slide-solution",
                "<h2>Our solution</h2><ul><li>One shared source for every team's figures.</li><li>Reports that update themselves every hour.</li><li>A change log for every number.</li></ul>"),
            ("Next steps", "slide-next-steps",
                "<h2>Next steps</h2><ul><li>Pilot with two teams in March.</li><li>Review the results in April.</li><li>Roll out to the whole company in May.</li></ul>"),
        ];

        // The overview is built as a whole document, not just as sections, because it owns the
        // menu that the slide pages reuse.
        var overview = new LandingPageDocument
        {
            Metadata = new LandingPageMetadata { Title = "Presentation", Slug = "presentation" },
        };
        overview.Menu.Layout = LandingPageLayout.TopMenu;
        // Menu items link by page slug. The first one points back to the overview itself, and the
        // slide items follow with orders 1 to 3.
        overview.Menu.Items.Add(new LandingPageMenuItem { Label = "Overview", LinkType = MenuLinkType.Page, LinkTarget = "presentation", Order = 0 });
        var items = new List<LandingPageSubComponent>();
        for (var i = 0; i < slides.Length; i++)
        {
            overview.Menu.Items.Add(new LandingPageMenuItem { Label = slides[i].Title, LinkType = MenuLinkType.Page, LinkTarget = slides[i].Slug, Order = i + 1 });
            // Slide i gets order i, a dark gradient picture captioned with its title, and that
            // title again as caption and alt text.
            var item = CreateCarouselItem(i, Picture(slides[i].Title, "#1a1a2e", "#0a0a1a"), slides[i].Title, slides[i].Title);
            item.Label = slides[i].Title;
            // CreateCarouselItem always adds a linked_page_slug field, so First cannot fail here.
            // Setting it ties the slide to the page that has that slug.
            item.Fields.First(f => f.Key == "linked_page_slug").Value = slides[i].Slug;
            items.Add(item);
        }
        // "#1a1a2e" counts as dark by IsDark's rule, so the heading and subheading get light
        // inline colours. The Start button scrolls to the carousel tagged slides.
        overview.Sections.Add(Header(0, "Quarterly product review", "Use the arrows, the keyboard or the mouse wheel to move through the slides.", "Start", "#slides", "#1a1a2e"));
        // The item list is spread into an array for Carousel's params argument. The anchor id
        // slides is the target of the Start button above.
        overview.Sections.Add(WithTrackingId("slides", Carousel(1, "Slides",
            new LandingPageCarouselSettings { ShowPlaybackControls = true, AutoPlayInterval = 8000, CarouselHeight = "480px" },
            [.. items])));

        // The overview comes first in the page list, followed by one page per slide in slide
        // order.
        var pages = new List<LandingPageDocument> { overview };
        foreach (var slide in slides)
        {
            // Each slide page uses the slide's title and slug, which are exactly what the menu
            // items and carousel links point at.
            var page = new LandingPageDocument { Metadata = new LandingPageMetadata { Title = slide.Title, Slug = slide.Slug } };
            // The page's menu is pointed at the overview's id, so slide pages add no menu items of
            // their own.
            page.Menu.MenuSourcePageId = overview.Id;
            // Each slide page holds a single Content section containing the slide's HTML list.
            page.Sections.Add(Content(0, slide.Title, "Content", slide.Html));
            pages.Add(page);
        }

        // Sections is the overview's own list, not a copy, so the template's sections and the
        // first page's sections are the same object.
        return new LandingPageTemplate
        {
            Id = "presentation",
            Name = "Presentation",
            Description = "A slide deck: an overview page whose carousel shows the slide pages, with a shared top menu.",
            Sections = overview.Sections,
            IsMultiPage = true,
            Pages = pages,
        };
    }

    private static LandingPageTemplate EmptyPopup()
    {
        // The centred text takes order 0 and the centred Close button order 1, both in the same
        // section.
        var section = Content(0, "Content", "Content", "<h2>Popup title</h2><p>Write your message here.</p>", "Center");
        // A ClosePopup button needs no URL, so its target is empty. This template sets no
        // Document; only Behavior marks it as a popup.
        section.SubComponents.Add(Button(1, "Close", "ClosePopup", "", alignment: "Center"));
        return new LandingPageTemplate
        {
            Id = "empty-popup",
            Name = "Empty popup",
            Description = "A blank popup page with a title, a message and a close button.",
            Behavior = LandingPageBehavior.Popup,
            Sections = [section],
        };
    }

    /// <summary>A ready-made consent popup: Necessary locked on, Analytics and Marketing offered and off.</summary>
    private static LandingPageTemplate GdprPopup()
    {
        // The heading sits alone in the section's first text element, and the description and
        // buttons follow with orders 1 to 4.
        var section = Content(0, "Cookie consent", "Heading", "<h2>We value your privacy</h2>", "Left");
        section.SubComponents.Add(Text(1, "Description",
            "<p>We use cookies that are needed for this site to work. With your permission we also use analytics cookies to improve the site and marketing cookies to show relevant offers. You can change your choice at any time.</p>"));
        // All three buttons use the ClosePopup link type. They differ only in label and, for
        // Customize, the Outlined variant.
        section.SubComponents.Add(Button(2, "Accept all", "ClosePopup", ""));
        section.SubComponents.Add(Button(3, "Reject all", "ClosePopup", ""));
        section.SubComponents.Add(Button(4, "Customize", "ClosePopup", "", variant: "Outlined"));

        // Unlike the other templates, this one builds a whole document, because the GDPR flag, the
        // consent categories and the popup width are set on the document rather than on a section.
        var doc = new LandingPageDocument
        {
            Metadata = new LandingPageMetadata { Title = "Cookie consent", Slug = "cookie-consent" },
            Behavior = LandingPageBehavior.Popup,
            IsGdpr = true,
            Gdpr = new GdprPopupSettings { Categories = GdprPopupSettings.DefaultCategories() },
            PopupWidth = 640,
            Sections = [section],
        };
        // Sections refers to the document's own list, so the template's sections and the
        // document's sections are the same object.
        return new LandingPageTemplate
        {
            Id = "gdpr-popup",
            Name = "GDPR cookie consent",
            Description = "A consent popup with Necessary, Analytics and Marketing categories and Accept, Reject and Customize buttons.",
            Behavior = LandingPageBehavior.Popup,
            Sections = doc.Sections,
            Document = doc,
        };
    }

    /// <summary>
    /// The params array is copied into a new list. Each section keeps the order its builder was
    /// given, not its position in this call.
    /// </summary>
    private static LandingPageTemplate Page(string id, string name, string description, params LandingPageSection[] sections) =>
        new() { Id = id, Name = name, Description = description, Sections = [.. sections] };

    // ── Sections with content ───────────────────────────────────────────────────

    private static LandingPageSection Header(int order, string heading, string subheading, string buttonText, string buttonAnchor, string background = "#eef4ff")
    {
        // The background colour comes from the caller, and the padding is set to 64 for the hero.
        var section = NewSection(order, LandingPageSectionType.Header);
        section.BackgroundColor = background;
        section.PaddingVertical = 64;
        // For example, "#1a1a2e" gives 0.299×26 + 0.587×26 + 0.114×46 ≈ 28, below 128, so it is
        // dark. "#eef4ff" gives about 243, so it is light. Any value not in #rrggbb form counts as
        // light.
        var dark = IsDark(background);
        // On a dark background the heading is set to white and the subheading to light grey
        // through inline styles. On a light background no style attribute is added and the
        // elements keep their default colour.
        var color = dark ? " style=\"color:#ffffff\"" : "";
        var muted = dark ? " style=\"color:#dee2e6\"" : "";
        section.SubComponents.Add(Text(0, "Heading", $"<h1{color}>{heading}</h1>", "Center"));
        section.SubComponents.Add(Text(1, "Subheading", $"<p{muted}>{subheading}</p>", "Center"));
        // This is an Anchor button whose target is a "#id". The templates set the matching
        // TrackingId on the target section.
        section.SubComponents.Add(Button(2, buttonText, "Anchor", buttonAnchor, alignment: "Center"));
        return section;
    }

    /// <summary>
    /// Card i gets order i, and the card's title is also its label in the editor.
    /// </summary>
    private static LandingPageSection Features(int order, string heading, params (string Title, string Description)[] cards)
    {
        var section = NewSection(order, LandingPageSectionType.Features);
        // The heading is a plain-text section field, not a Text element.
        // MigrateFlatFieldsToSubComponents skips Features sections, so it stays that way.
        section.Fields.Add(Field("heading", "Heading", LandingPageFieldType.PlainText, heading));
        for (var i = 0; i < cards.Length; i++)
            section.SubComponents.Add(FeatureCard(i, cards[i].Title, cards[i].Title, cards[i].Description));
        return section;
    }

    /// <summary>A Content section with one text element.</summary>
    private static LandingPageSection Content(int order, string label, string textLabel, string html, string alignment = "Left")
    {
        // This overrides the label NewSection took from the type name, for example with "About" or
        // "Open roles".
        var section = NewSection(order, LandingPageSectionType.Content);
        section.Label = label;
        section.SubComponents.Add(Text(0, textLabel, html, alignment));
        return section;
    }

    private static LandingPageSection ImageText(int order, string src, string alt, string headingHtml, string bodyHtml, string buttonText, string layout)
    {
        var section = NewSection(order, LandingPageSectionType.ImageText);
        // The Image Position dropdown offers Left and Right. The new-section factory uses Left and
        // the business template uses Right.
        section.Fields.Add(Field("layout", "Image Position", LandingPageFieldType.Dropdown, layout, "Left", "Right"));
        // The element order is image, heading, description, button, 0 to 3.
        section.SubComponents.Add(Image(0, "Image", src, alt));
        section.SubComponents.Add(Text(1, "Heading", headingHtml));
        section.SubComponents.Add(Text(2, "Description", bodyHtml));
        // The button always scrolls to "#contact", whatever the template, so it only lands on a
        // section when one carries that anchor id.
        section.SubComponents.Add(Button(3, buttonText, "Anchor", "#contact"));
        return section;
    }

    private static LandingPageSection Testimonials(int order, string heading, params (string Quote, string Author)[] quotes)
    {
        var section = NewSection(order, LandingPageSectionType.Testimonials);
        section.Fields.Add(Field("heading", "Heading", LandingPageFieldType.PlainText, heading));
        for (var i = 0; i < quotes.Length; i++)
            section.SubComponents.Add(TestimonialCard(i, quotes[i].Author, quotes[i].Quote, quotes[i].Author));
        return section;
    }

    private static LandingPageSection Pricing(int order, string heading, params (string Name, string Price, string Features)[] tiers)
    {
        var section = NewSection(order, LandingPageSectionType.Pricing);
        section.Fields.Add(Field("heading", "Heading", LandingPageFieldType.PlainText, heading));
        // Each tier's name serves as both its editor label and its name field. The features text
        // is passed through unchanged.
        for (var i = 0; i < tiers.Length; i++)
            section.SubComponents.Add(PricingTier(i, tiers[i].Name, tiers[i].Name, tiers[i].Price, tiers[i].Features));
        return section;
    }

    private static LandingPageSection Contact(int order, string heading, string body, string email)
    {
        // Every element is centred: heading, description, a mailto link and a mailto button, with
        // orders 0 to 3.
        var section = NewSection(order, LandingPageSectionType.Contact);
        section.SubComponents.Add(Text(0, "Heading", $"<h2>{heading}</h2>", "Center"));
        section.SubComponents.Add(Text(1, "Description", $"<p>{body}</p>", "Center"));
        section.SubComponents.Add(Text(2, "Email", $"<p><a href=\"mailto:{email}\">{email}</a></p>", "Center"));
        // The button's link type is External with a mailto: URL, so it opens the visitor's mail
        // program rather than a page.
        section.SubComponents.Add(Button(3, "Send an email", "External", $"mailto:{email}", alignment: "Center"));
        return section;
    }

    private static LandingPageSection Footer(int order, string company)
    {
        var section = NewSection(order, LandingPageSectionType.Footer);
        // The footer background is always light grey, and unlike Header no text colour is adjusted
        // for it.
        section.BackgroundColor = "#f8f9fa";
        section.SubComponents.Add(Text(0, "Footer Links",
            "<p><a href=\"#\">Privacy policy</a> · <a href=\"#\">Terms of use</a> · <a href=\"#contact\">Contact</a></p>", "Center"));
        // The year is written into the HTML once, when the section is built. The stored text does
        // not change in later years.
        section.SubComponents.Add(Text(1, "Copyright", $"<p>© {DateTime.UtcNow.Year} {company}. All rights reserved.</p>", "Center"));
        return section;
    }

    private static LandingPageSection Carousel(int order, string heading, LandingPageCarouselSettings settings, params LandingPageSubComponent[] items)
    {
        // The heading is a section field, and the settings object is stored exactly as passed.
        var section = NewSection(order, LandingPageSectionType.Carousel);
        section.Fields.Add(Field("heading", "Heading", LandingPageFieldType.PlainText, heading));
        section.CarouselSettings = settings;
        // Slides are added in argument order and keep the orders the caller gave them.
        section.SubComponents.AddRange(items);
        return section;
    }

    /// <summary>Sets the anchor id that buttons and menus link to.</summary>
    private static LandingPageSection WithTrackingId(string trackingId, LandingPageSection section)
    {
        // It returns the same section, so a builder call can be wrapped inline inside a template's
        // section list.
        section.TrackingId = trackingId;
        return section;
    }

    /// <summary>
    /// The label starts as the enum name, for example "Header", and builders may overwrite it.
    /// </summary>
    private static LandingPageSection NewSection(int order, LandingPageSectionType type) =>
        new() { SectionType = type, Label = type.ToString(), Order = order };

    // ── Elements ────────────────────────────────────────────────────────────────

    private static LandingPageSubComponent Text(int order, string label, string html, string alignment = "Left") =>
        NewSub(order, "Text", label,
            Field("content", "Content", LandingPageFieldType.RichText, html),
            Field("alignment", "Alignment", LandingPageFieldType.Dropdown, alignment, Alignments),
            Field("css_class", "CSS Class", LandingPageFieldType.PlainText, ""),
            Field("text_bold", "Bold", LandingPageFieldType.Dropdown, "False", FalseTrue),
            Field("text_italic", "Italic", LandingPageFieldType.Dropdown, "False", FalseTrue),
            Field("text_underline", "Underline", LandingPageFieldType.Dropdown, "False", FalseTrue),
            Field("shadow_enabled", "Drop Shadow", LandingPageFieldType.Dropdown, "False", FalseTrue),
            Number("shadow_x", "Shadow X", "0", -20, 20),
            Number("shadow_y", "Shadow Y", "2", -20, 20),
            Number("shadow_blur", "Shadow Blur", "4", 0, 40),
            Field("shadow_color", "Shadow Color", LandingPageFieldType.Color, "#000000"));

    /// <summary>
    /// Columns and rows range from 1 to 12, width from 10 to 100 and gap from 0 to 10.
    /// column_widths starts empty.
    /// </summary>
    private static LandingPageSubComponent Grid(int order, int columns, int rows) =>
        NewSub(order, "Grid", "Grid",
            Number("columns", "Columns", columns.ToString(), 1, 12),
            Number("rows", "Rows", rows.ToString(), 1, 12),
            Field("column_widths", "Column Widths", LandingPageFieldType.PlainText, ""),
            Number("gap", "Gap", "1", 0, 10),
            Number("width", "Width", "100", 10, 100),
            Field("alignment", "Alignment", LandingPageFieldType.Dropdown, "Center", Alignments),
            Field("show_borders", "Show Borders", LandingPageFieldType.Dropdown, "False", FalseTrue),
            Field("css_class", "CSS Class", LandingPageFieldType.PlainText, ""));

    /// <summary>
    /// object_fit defaults to cover, and its options are the five CSS object-fit keywords.
    /// </summary>
    private static LandingPageSubComponent Image(int order, string label, string src, string alt) =>
        NewSub(order, "Image", label,
            Field("src", "Image", LandingPageFieldType.Image, src),
            Field("alt", "Alt Text", LandingPageFieldType.PlainText, alt),
            Field("css_class", "CSS Class", LandingPageFieldType.PlainText, ""),
            Field("object_fit", "Content Fit", LandingPageFieldType.Dropdown, "cover", "cover", "contain", "fill", "none", "scale-down"));

    /// <summary>A button; linkType is External, Anchor, Page, JavaScript or ClosePopup, and target its URL.</summary>
    private static LandingPageSubComponent Button(int order, string text, string linkType, string target, string variant = "Filled", string alignment = "Left") =>
        NewSub(order, "Button", text,
            Field("text", "Label", LandingPageFieldType.PlainText, text),
            Field("link_type", "Link Type", LandingPageFieldType.Dropdown, linkType, "External", "Anchor", "Page", "JavaScript", "ClosePopup"),
            Field("link_url", "URL", LandingPageFieldType.Link, target),
            Field("link_page_slug", "Page", LandingPageFieldType.PlainText, ""),
            Field("open_in_new_tab", "Open in New Tab", LandingPageFieldType.Dropdown, "False", FalseTrue),
            Field("animated_border", "Animated Border", LandingPageFieldType.Dropdown, "False", FalseTrue),
            Field("base_color", "Base Color", LandingPageFieldType.Color, ""),
            Field("font_color", "Font Color", LandingPageFieldType.Color, ""),
            Field("css_class", "CSS Class", LandingPageFieldType.PlainText, ""),
            Field("icon", "Icon Class", LandingPageFieldType.PlainText, ""),
            Field("variant", "Variant", LandingPageFieldType.Dropdown, variant, Enum.GetNames<EvnobexButtonVariant>()),
            Field("size", "Size", LandingPageFieldType.Dropdown, nameof(EvnobexComponentSize.Medium), Enum.GetNames<EvnobexComponentSize>()),
            Field("text_style", "Text Style", LandingPageFieldType.Dropdown, nameof(EvnobexButtonTextStyle.Normal), Enum.GetNames<EvnobexButtonTextStyle>()),
            Field("icon_position", "Icon Position", LandingPageFieldType.Dropdown, nameof(EvnobexButtonIconPosition.Left), Enum.GetNames<EvnobexButtonIconPosition>()),
            Field("animation_mode", "Animation Mode", LandingPageFieldType.Dropdown, nameof(EvnobexButtonAnimationMode.Circle), Enum.GetNames<EvnobexButtonAnimationMode>()),
            Field("alignment", "Alignment", LandingPageFieldType.Dropdown, alignment, Alignments));

    /// <summary>
    /// The background colour starts empty on feature, testimonial and pricing cards alike.
    /// </summary>
    private static LandingPageSubComponent FeatureCard(int order, string label, string title, string description) =>
        NewSub(order, "FeatureCard", label,
            Field("title", "Title", LandingPageFieldType.PlainText, title),
            Field("description", "Description", LandingPageFieldType.TextArea, description),
            Field("background_color", "Background", LandingPageFieldType.Color, ""));

    private static LandingPageSubComponent TestimonialCard(int order, string label, string quote, string author) =>
        NewSub(order, "TestimonialCard", label,
            Field("quote", "Quote", LandingPageFieldType.TextArea, quote),
            Field("author", "Author", LandingPageFieldType.PlainText, author),
            Field("background_color", "Background", LandingPageFieldType.Color, ""));

    /// <summary>A price plan; features holds one feature per line.</summary>
    private static LandingPageSubComponent PricingTier(int order, string label, string name, string price, string features) =>
        NewSub(order, "PricingTier", label,
            Field("name", "Name", LandingPageFieldType.PlainText, name),
            Field("price", "Price", LandingPageFieldType.PlainText, price),
            Field("features", "Features", LandingPageFieldType.TextArea, features),
            Field("background_color", "Background", LandingPageFieldType.Color, ""));

    /// <summary>
    /// The fields are copied into the element's own list, so the params array is not shared with
    /// the element.
    /// </summary>
    private static LandingPageSubComponent NewSub(int order, string type, string label, params LandingPageField[] fields) =>
        new() { SubComponentType = type, Label = label, Order = order, Fields = [.. fields] };

    /// <summary>
    /// Only Dropdown fields get an options list, copied from options; every other field type gets
    /// null. For example, Field("layout", …, Dropdown, "Left", "Left", "Right") has the value Left
    /// and the options [Left, Right].
    /// </summary>
    private static LandingPageField Field(string key, string label, LandingPageFieldType type, string value, params string[] options) =>
        new()
        {
            Key = key, Label = label, FieldType = type, Value = value,
            DropdownOptions = type == LandingPageFieldType.Dropdown ? [.. options] : null,
        };

    /// <summary>
    /// Number fields carry their range in Min and Max and always step by 1. The value itself stays
    /// text, such as "2".
    /// </summary>
    private static LandingPageField Number(string key, string label, string value, int min, int max) =>
        new() { Key = key, Label = label, FieldType = LandingPageFieldType.Number, Value = value, Min = min, Max = max, Step = 1 };

    /// <summary>An SVG picture with a gradient and a caption, as a data URL (no network needed).</summary>
    private static string Picture(string caption, string from, string to)
    {
        // The SVG is a 1200×675 (16:9) canvas with a diagonal gradient from the top-left colour to
        // the bottom-right, and the caption centred in white. The caption is HTML-encoded so
        // characters such as & or < cannot break the SVG markup.
        var svg = "<svg xmlns='http://www.w3.org/2000/svg' width='1200' height='675' viewBox='0 0 1200 675'>" +
                  $"<defs><linearGradient id='g' x1='0' y1='0' x2='1' y2='1'><stop offset='0' stop-color='{from}'/><stop offset='1' stop-color='{to}'/></linearGradient></defs>" +
                  "<rect width='1200' height='675' fill='url(#g)'/>" +
                  $"<text x='600' y='360' font-family='Arial,sans-serif' font-size='64' fill='#ffffff' text-anchor='middle'>{System.Net.WebUtility.HtmlEncode(caption)}</text></svg>";
        // Uri.EscapeDataString percent-encodes quotes, spaces, angle brackets and #, so the whole
        // SVG survives as one data URL. For example, the # in url(#g) becomes %23.
        return "data:image/svg+xml," + Uri.EscapeDataString(svg);
    }

    /// <summary>True for a #rrggbb colour whose perceived brightness is below half.</summary>
    private static bool IsDark(string hex) =>
        hex.Length == 7 && hex[0] == '#'
        && 0.299 * Convert.ToInt32(hex[1..3], 16) + 0.587 * Convert.ToInt32(hex[3..5], 16) + 0.114 * Convert.ToInt32(hex[5..7], 16) < 128;
}
