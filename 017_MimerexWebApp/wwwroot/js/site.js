// The site's base script. AppBase (the site's root address) is set by the layout.

// Builds an address from a base and an object of query values; values already in the base stay.
function CreateUrl(url, params) {
    var query = new URLSearchParams(params || {}).toString();
    if (!query) {
        return url;
    }
    return url + (url.indexOf("?") < 0 ? "?" : "&") + query;
}

// The layout's values the views read (the device, the insider preview, the tree's icons).
var LAYOUT_GLOBAL = window.LAYOUT_GLOBAL || {
    device: { mobileDeviceOrOA: false },
    insiderPreview: false,
    icons: { treeCollapse: 'chevron_down_20_regular', treeExpand: 'chevron_right_20_regular' }
};
