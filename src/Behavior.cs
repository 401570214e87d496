/*
 * Reads a behavior JSON node into templates, styles and raw JSON parts for a data node. Defaults
 * are set first. Then each of the "main", "breadcrumb", "menu_item" and "world" sections overrides
 * only the keys it contains. Styles are built by Style.CreateStyle from the style JSON, the data
 * node and a section name.
 */
using SimpleJSON;
public class Behavior
{
    const string cMainKey = "main";
    const string cBreadcrumbKey = "breadcrumb";
    const string cMenuItemKey = "menu_item";
    const string cWorldKey = "world";
    const string cTemplateKey = "template";
    const string cStyleKey = "style";
    const string cGeometryKey = "geometry";
    const string cFunctionsKey = "functions";
    public string MainTemplate { get; private set; }

    public Style MainStyle { get; private set; }
    
    public string BreadcrumbTemplate { get; private set; }
	
	public Style BreadcrumbStyle { get; private set; }

	public string MenuItemTemplate { get; private set; }

	public Style MenuItemStyle { get; private set; }
    
	public JSONNode WorldNode { get; set; }

	public Style WorldStyle { get; set; }
    
	public JSONNode FunctionsNode { get; set; }

  
	public Behavior(JSONNode pBhvNode, DataNode pDataNode)
	{
        // Setting defaults first means a null pBhvNode, or a section or key that is absent, still
        // leaves a usable template and style.
        InitWithDefaultValue();
		if (pBhvNode != null)
		{
			if (pBhvNode[cMainKey] != null)
			{
				if (pBhvNode[cMainKey][cTemplateKey] != null)
				{
				    MainTemplate = pBhvNode[cMainKey][cTemplateKey].Value;
				}
				if (pBhvNode[cMainKey][cStyleKey] != null)
				{
				    MainStyle = Style.CreateStyle(pBhvNode[cMainKey][cStyleKey], pDataNode, cMainKey);
				}
			}
			if (pBhvNode[cBreadcrumbKey] != null)
			{
				if (pBhvNode[cBreadcrumbKey][cTemplateKey] != null)
				{
					BreadcrumbTemplate = pBhvNode[cBreadcrumbKey][cTemplateKey].Value;
				}
				if (pBhvNode[cBreadcrumbKey][cStyleKey] != null)
				{
					BreadcrumbStyle = Style.CreateStyle(pBhvNode[cBreadcrumbKey][cStyleKey], pDataNode, cBreadcrumbKey);
				}
			}
			if (pBhvNode[cMenuItemKey] != null)
			{
				if (pBhvNode[cMenuItemKey][cTemplateKey] != null)
				{
					MenuItemTemplate = pBhvNode[cMenuItemKey][cTemplateKey].Value;
				}
				if (pBhvNode[cMenuItemKey][cStyleKey] != null)
				{
					// The style name passed here is "menuItem", not the "menu_item" key used to
					// find the section.
					MenuItemStyle = Style.CreateStyle(pBhvNode[cMenuItemKey][cStyleKey], pDataNode, "menuItem");
				}
			}
			if (pBhvNode[cWorldKey] != null)
			{
				if (pBhvNode[cWorldKey][cStyleKey] != null)
				{
					WorldStyle = Style.CreateStyle(pBhvNode[cWorldKey][cStyleKey], pDataNode, cWorldKey);
				}

				// The world section has no template; its geometry is stored as raw JSON and is
				// only assigned when a world section exists.
				WorldNode = pBhvNode[cWorldKey][cGeometryKey];
			}
			// Unlike the sections above, the functions entry is assigned without a presence check
			// whenever pBhvNode is not null.
			FunctionsNode = pBhvNode[cFunctionsKey];
		}
	}

    private void InitWithDefaultValue()
    {
        // Each default style is looked up by its default template name, and the world style by the
        // name "worldDefault".
        MainTemplate = "SimpleListMenu";
        MainStyle = Style.GetStyle(MainTemplate);
        BreadcrumbTemplate = "NoBreadcrumb";
        BreadcrumbStyle = Style.GetStyle(BreadcrumbTemplate);
        MenuItemTemplate = "SimpleMenuItem";
        MenuItemStyle = Style.GetStyle(MenuItemTemplate);
        WorldStyle = Style.GetStyle("worldDefault");
    }

}
