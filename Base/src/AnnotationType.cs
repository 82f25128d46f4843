namespace Base
{ 
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so AT_NONE is the default and
    /// inserting a member shifts every later value.
    /// </summary>
    public enum AnnotationType
    {
        AT_NONE,            // no annotation at this location
        AT_PENCIL,          // user is scribbling between pen-down and pen-up
        AT_HILITE,          // user is highlighting a region between pen-down and pen-up
        AT_LINE,            // straight line between pen-down and pen-up
        AT_CIRCLE,          // circle between pen-down and pen-up
        AT_SQUARE,          // rectangle between pen-down and pen-up
        AT_TEXT,            // text to be displayed at coordinate of pen-down
        AT_CIRCLE_FILLED,   // circle between pen-down and pen-up
        AT_SQUARE_FILLED,   // rectangle between pen-down and pen-up
        AT_IMAGE,           // image to be displayed
        AT_CALLIGRAPHY,     // user is scribbling between pen-down and pen-up
        AT_VIDEO_ANALYSIS_BOX,
        TRUETYPE_PENCIL,
        LASERPOINTER,

        NONE = AT_NONE, PENCIL = AT_PENCIL, HIGHLIGHT = AT_HILITE, HIGHLIGHTER = AT_HILITE, LINE = AT_LINE,
        ELLIPSE = AT_CIRCLE, OVAL = AT_CIRCLE, RECTANGLE = AT_SQUARE, TEXT = AT_TEXT, NOTE = AT_TEXT,
        FILLED_ELLIPSE = AT_CIRCLE_FILLED, FILLED_RECTANGLE = AT_SQUARE_FILLED, IMAGE = AT_IMAGE,
        CALLIGRAPHY = AT_CALLIGRAPHY, VIDEO_ANALYSIS_BOX = AT_VIDEO_ANALYSIS_BOX
    };
     
}
