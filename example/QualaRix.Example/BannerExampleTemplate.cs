/*
 * Builds the example's sample banner template in code. Build turns each entry of Sizes into a
 * banner with a background layer and a copy layer, serializes the template with BpttSerializer,
 * then attaches the two pictures under the ids "photo" and "logo" that the layers' image objects
 * refer to. Both layer builders derive every position from the banner's width and height and
 * switch to a stacked layout for tall banners.
 */
using System.Text;
using Evnobex.Components.Tools;

namespace QualaRix.Example;

/// <summary>
/// The example's banner template ("Spring Sale" in six sizes), built in code with the library's own
/// <see cref="BpttSerializer"/>: each banner has its own background and copy layers, and the pictures
/// are SVG data URLs (the photo is the example's <c>wwwroot/banner/mountains.svg</c>).
/// </summary>
public static class BannerExampleTemplate
{
    /// <summary>
    /// Banners are added to the template in this order; each name holds the network word that a
    /// social lookup matches on.
    /// </summary>
    public static readonly (string Name, int Width, int Height, BannerCategory Category)[] Sizes =
    [
        ("Facebook Feed", 1200, 630, BannerCategory.Social),
        ("Instagram Story", 1080, 1920, BannerCategory.Social),
        ("LinkedIn Cover", 1584, 396, BannerCategory.Social),
        ("YouTube Thumbnail", 1280, 720, BannerCategory.Social),
        ("Pinterest Pin", 1000, 1500, BannerCategory.Social),
        ("Medium Rectangle", 300, 250, BannerCategory.Display),
    ];

    /// <summary>
    /// Drawn at 200×200, the source size the copy layer gives the logo image.
    /// </summary>
    private const string LogoSvg = """
        <svg xmlns="http://www.w3.org/2000/svg" width="200" height="200" viewBox="0 0 200 200">
          <circle cx="100" cy="100" r="96" fill="#f97316"/>
          <text x="100" y="132" font-size="96" font-weight="bold" font-family="sans-serif" text-anchor="middle" fill="#ffffff">S</text>
        </svg>
        """;

    /// <summary>The template as a .bptt document, with the photo read from <paramref name="webRootPath"/>.</summary>
    public static BpttDocument Build(string webRootPath)
    {
        var template = new BannerTemplate();
        foreach (var (name, width, height, category) in Sizes)
        {
            var banner = new BannerFormat { Name = name, Width = width, Height = height, Category = category, BackgroundColor = "#1f2937" };
            // Each banner owns detached copies of its layers, with the background at ZOrder 0
            // below the copy at 1.
            banner.LayerRefs.Add(new BannerLayerRef { ZOrder = 0, IsDetached = true, DetachedLayer = BackgroundLayer(width, height) });
            banner.LayerRefs.Add(new BannerLayerRef { ZOrder = 1, IsDetached = true, DetachedLayer = CopyLayer(width, height) });
            template.Banners.Add(banner);
        }

        var bptt = BpttSerializer.BuildBpttDocument(template);
        // Images are added after serialization under the ids the image objects use; if
        // mountains.svg is missing, ReadAllText throws.
        bptt.Images["photo"] = SvgDataUrl(File.ReadAllText(Path.Combine(webRootPath, "banner", "mountains.svg")));
        bptt.Images["logo"] = SvgDataUrl(LogoSvg);
        return bptt;
    }

    private static string SvgDataUrl(string svg) => "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(svg));

    /// <summary>The photo, cropped to cover the banner, under a dark panel where the copy goes.</summary>
    private static EditorLayer BackgroundLayer(int w, int h)
    {
        // Tall means a height above 1.2 times the width: this holds for the story and pin sizes
        // but not for the 300×250 rectangle.
        bool tall = h > w * 1.2;
        double aspect = (double)w / h;
        // Crops the 800×600 photo to the banner's aspect, centred. A banner wider than 4:3 keeps
        // the full width: 1200×630 has an aspect of about 1.905, so the crop is 800×420 starting
        // at Y 90. A narrower banner keeps the full height: 1000×1500 gets a 400×600 crop starting
        // at X 200.
        var crop = aspect > 800.0 / 600
            ? new CropRect { X = 0, Y = (600 - 800 / aspect) / 2, Width = 800, Height = 800 / aspect }
            : new CropRect { X = (800 - 600 * aspect) / 2, Y = 0, Width = 600 * aspect, Height = 600 };
        var layer = new EditorLayer { Name = "Background" };
        layer.Objects.Add(new ImageObject { ImageId = "photo", SourceWidth = 800, SourceHeight = 600, Crop = crop, X = 0, Y = 0, Width = w, Height = h, ZOrder = 0 });
        // The dark panel at 60% opacity lies behind the copy. It covers the lower 55% of a tall
        // banner, and otherwise the left 66%, which the copy's text width stays inside.
        layer.Objects.Add(tall
            ? new ShapeObject { ShapeType = ShapeType.Rectangle, FillColor = "#111827", StrokeWidth = 0, Opacity = 0.6, X = 0, Y = h * 0.45, Width = w, Height = h * 0.55, ZOrder = 1 }
            : new ShapeObject { ShapeType = ShapeType.Rectangle, FillColor = "#111827", StrokeWidth = 0, Opacity = 0.6, X = 0, Y = 0, Width = w * 0.66, Height = h, ZOrder = 1 });
        return layer;
    }

    /// <summary>Logo, headline, sub-line and a call-to-action button, sized from the banner's shorter side.</summary>
    private static EditorLayer CopyLayer(int w, int h)
    {
        bool tall = h > w * 1.2;
        // Every size comes from the shorter side s. For 1200×630, s is 630, so p is about 44.1,
        // the logo about 100.8 and the headline 63.
        double s = Math.Min(w, h), p = s * 0.07, logo = s * 0.16;
        double headline = s * 0.1, sub = s * 0.05;
        double textWidth = tall ? w - 2 * p : w * 0.62 - p;
        // Tall banners start the text at mid-height, inside the panel that begins at 45%; others
        // start it below the logo, after a gap of 0.4p.
        double y = tall ? h * 0.5 : p + logo + p * 0.4;
        double ctaWidth = s * 0.42, ctaHeight = s * 0.12;
        // On wide banners the button follows the headline and sub-line but stops at the bottom
        // padding. For 1200×630 that is min(510.3, 414.54), giving 414.54. Tall banners pin the
        // button near the bottom, with an extra 5% of the height as margin.
        double ctaY = tall ? h - p - ctaHeight - h * 0.05 : Math.Min(h - p - ctaHeight, y + headline * 2.6 + sub * 2.8);

        var layer = new EditorLayer { Name = "Copy" };
        layer.Objects.Add(new ImageObject { ImageId = "logo", SourceWidth = 200, SourceHeight = 200, X = p, Y = p, Width = logo, Height = logo, ZOrder = 0 });
        layer.Objects.Add(new TextObject { Text = "Spring Sale", FontSize = Math.Round(headline), FontWeight = "bold", Color = "#ffffff", X = p, Y = y, Width = textWidth, Height = headline * 2.5, ZOrder = 1 });
        // The sub-line starts just below the headline box, which is 2.5 headline sizes tall.
        layer.Objects.Add(new TextObject { Text = "Up to 40% off outdoor gear this week only.", FontSize = Math.Round(sub), Color = "#e5e7eb", X = p, Y = y + headline * 2.6, Width = textWidth, Height = sub * 2.6, ZOrder = 2 });
        // A corner radius of half the height gives the button round ends.
        layer.Objects.Add(new ShapeObject { ShapeType = ShapeType.Rectangle, FillColor = "#f97316", StrokeColor = "#ffffff", StrokeWidth = 0, CornerRadius = ctaHeight / 2, X = p, Y = ctaY, Width = ctaWidth, Height = ctaHeight, ZOrder = 3 });
        layer.Objects.Add(new TextObject { Text = "Shop now", FontSize = Math.Round(ctaHeight * 0.45), FontWeight = "bold", Color = "#ffffff", TextAlign = "center", X = p, Y = ctaY + ctaHeight * 0.26, Width = ctaWidth, Height = ctaHeight * 0.6, ZOrder = 4 });
        return layer;
    }
}
