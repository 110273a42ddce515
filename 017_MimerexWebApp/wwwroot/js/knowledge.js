// The knowledge list (Views/Knowledge/Index): the detail it opens beside a selected article (id) — the
// article's detail (Knowledge/GetDetailContent), in its automatic translation when translate is set — and
// the article's own page.
function getKnowledgeDetailOptions(id, translate) {
    return {
        detailUrl: CreateUrl(AppBase + 'Knowledge/GetDetailContent', { id: id, translate: !!translate }),
        newPageUrl: CreateUrl(AppBase + 'Knowledge/Index', { id: id, translate: !!translate })
    };
}
