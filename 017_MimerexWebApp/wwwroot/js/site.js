// The site's base script. AppBase (the site's root address) is set by the layout.

// Builds an address from a base and an object of query values; values already in the base stay.
function CreateUrl(url, params) {
    var query = new URLSearchParams(params || {}).toString();
    if (!query) {
        return url;
    }
    return url + (url.indexOf("?") < 0 ? "?" : "&") + query;
}
