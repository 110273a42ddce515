// Suggestion boxes: a field that carries a suggestion action (an input's data-suggest-url or the compiled
// templates' data-data, or <mimerex-suggest-component source-url>) keeps the record's id (several ids joined
// by the delimiter where it takes several) as its posted value; the person types into a text box beside it,
// and after min-length characters and type-delay the action's records (Type=suggestion&Query=text) are listed
// under the box by their display property. Choosing one sets the id and shows the name; ids already held are
// shown by name (Type=value&Query=ids&Delimiter=,). The calls of the views are defined here:
// $(field).data('plugin_suggestion').addSelectedItemToList(item), $(field).suggestionbox('refreshValues'),
// element.addById(id) and refreshSuggestValueFromPopup(name, id).
function Suggestion(field, options) {
    this.$field = $(field);
    this.o = options;
    this.items = [];
    this.$text = $('<input type="text" class="form-control suggest__text" autocomplete="off">')
        .attr('placeholder', this.$field.attr('placeholder') || null)
        .prop('disabled', this.$field.prop('disabled')).prop('readOnly', this.$field.prop('readOnly'));
    this.$chosen = $('<ul class="suggestListItems" style="list-style:none;padding:0;margin:0"></ul>');
    this.$list = $('<ul class="suggest__list" style="list-style:none;padding:0;margin:0;position:absolute;z-index:1000;background:#fff;border:1px solid #ccc;max-height:16em;overflow:auto;display:none"></ul>');
    this.$box = $('<div class="suggest" style="position:relative"></div>').append(this.$chosen, this.$text, this.$list);
    options.after.after(this.$box);

    var self = this, timer;
    this.$text.on('input', function () {
        clearTimeout(timer);
        if (!self.multiple()) self.setItems([]);
        var text = self.$text.val();
        if (text.length < self.o.minLength) { self.$list.hide(); return; }
        timer = setTimeout(function () { self.suggest(text); }, self.o.typeDelay);
    }).on('focus', function () {
        if (!self.multiple() && self.items.length) this.select();
        if (self.o.showOnClick && !self.$text.val()) self.suggest('');
    }).on('blur', function () {
        setTimeout(function () {
            self.$list.hide();
            if (!self.multiple() && !self.items.length) self.$text.val('');
        }, 200);
    }).on('keydown', function (e) {
        if (e.key === 'Enter' && self.$list.is(':visible')) {
            e.preventDefault();
            self.$list.children('li[data-index]').first().trigger('mousedown');
        }
    });
    this.refreshValues();
}

Suggestion.prototype.multiple = function () { return this.o.maxSelection !== 1; };
Suggestion.prototype.id = function (item) { return item[this.o.valueProperty] != null ? String(item[this.o.valueProperty]) : ''; };
Suggestion.prototype.name = function (item) { return item[this.o.displayProperty] != null ? item[this.o.displayProperty] : this.id(item); };

Suggestion.prototype.request = function (type, query) {
    // Posted, as the actions that name a verb take it; the parameters written in the address stay there.
    return $.post(this.o.url, $.extend({}, this.o.queryParams, { Type: type, Query: query, Delimiter: this.o.delimiter }), null, 'json');
};

Suggestion.prototype.suggest = function (text) {
    var self = this;
    this.request('suggestion', text).done(function (records) {
        if (self.$text.val() !== text) return;
        self.$list.empty();
        $.each(records || [], function (i, item) {
            // A heading row (SuggestionRowType other than Result: a group's name, "no results") is shown, not chosen.
            if (item.RowType && item.RowType !== 4) {
                if (item.Name) $('<li style="padding:.25em .5em;font-weight:bold"></li>').text(item.Name).appendTo(self.$list);
                return;
            }
            if (self.id(item) === '' || self.values().indexOf(self.id(item)) >= 0) return;
            $('<li style="padding:.25em .5em;cursor:pointer"></li>').attr('data-index', i).text(self.name(item))
                .on('mousedown', function (e) { e.preventDefault(); self.addSelectedItemToList(item); self.$list.hide(); })
                .appendTo(self.$list);
        });
        self.$list.toggle(self.$list.children('[data-index]').length > 0);
    });
};

Suggestion.prototype.values = function () {
    var value = this.o.input.val();
    return value ? String(value).split(this.o.delimiter).filter(function (v) { return v !== ''; }) : [];
};

// Shows the chosen records and writes their ids into the posted field.
Suggestion.prototype.setItems = function (items) {
    var self = this;
    this.items = items;
    this.o.input.val(items.map(function (item) { return self.id(item); }).join(this.o.delimiter));
    this.$chosen.empty();
    if (this.multiple()) {
        $.each(items, function (i, item) {
            $('<li class="suggestListItemData"></li>').text(self.name(item) + ' ').data('data', item).append(
                $('<a href="#" class="suggest__remove" aria-label="remove">×</a>').on('click', function (e) {
                    e.preventDefault();
                    self.setItems(self.items.filter(function (x) { return x !== item; }));
                })).appendTo(self.$chosen);
        });
    } else {
        this.$text.val(items.length ? this.name(items[0]) : this.$text.val());
    }
    this.o.input.trigger('change');
};

Suggestion.prototype.addSelectedItemToList = function (item) {
    if (this.values().indexOf(this.id(item)) >= 0) return;
    this.setItems(this.multiple() ? this.items.concat([item]) : [item]);
    if (this.multiple()) this.$text.val('');
};

// Reads the names of the ids the field holds.
Suggestion.prototype.refreshValues = function () {
    var self = this, ids = this.values();
    if (!ids.length) { this.items = []; this.$chosen.empty(); if (!this.multiple()) this.$text.val(''); return; }
    this.request('value', ids.join(',')).done(function (records) {
        if (records && records.length && self.values().join(',') === ids.join(',')) self.setItems(records);
    });
};

// Adds the record of the id (its name read as the field's ids are), keeping those already chosen.
Suggestion.prototype.addById = function (id) {
    var self = this;
    this.request('value', String(id)).done(function (records) {
        if (records && records.length) self.addSelectedItemToList(records[0]);
    });
};

$.fn.suggestionbox = function (method) {
    var args = Array.prototype.slice.call(arguments, 1);
    return this.each(function () {
        var plugin = $(this).data('plugin_suggestion');
        if (plugin && typeof plugin[method] === 'function') plugin[method].apply(plugin, args);
    });
};

function refreshSuggestValueFromPopup(name, id) {
    $('[data-autoRefreshValue="' + name + '"], [auto-refresh-value="' + name + '"]').each(function () {
        var plugin = $(this).data('plugin_suggestion');
        if (plugin && id) plugin.addById(id);
    });
}

function initSuggestions(root) {
    $(root).find('input[data-suggest-url], input[data-data]').addBack('input[data-suggest-url], input[data-data]').each(function () {
        var $input = $(this), type = $input.attr('data-type') || '';
        if ($input.data('plugin_suggestion') || !($input.attr('data-suggest-url') || $input.attr('data-data'))) return;
        var max = $input.attr('data-max-selection') || (/members|list|objects/i.test(type) ? -1 : 1);
        var plugin = new Suggestion(this, {
            input: $input, after: $input, url: $input.attr('data-suggest-url') || $input.attr('data-data'),
            valueProperty: $input.attr('data-value-property') || 'Id', displayProperty: $input.attr('data-display-property') || 'Name',
            maxSelection: parseInt(max, 10), delimiter: $input.attr('data-delimiter') || ',', minLength: 1, typeDelay: 400,
            showOnClick: $input.attr('data-showSuggestionsOnClick') !== 'false', queryParams: {}
        });
        $input.attr('type', 'hidden').data('plugin_suggestion', plugin);
        this.addById = plugin.addById.bind(plugin);
    });
    $(root).find('mimerex-suggest-component[source-url]').each(function () {
        var $el = $(this);
        if ($el.data('plugin_suggestion')) return;
        var $input = $('<input type="hidden">').attr('name', $el.attr('name')).val($el.attr('value') || '');
        $el.prepend($input);
        var plugin = new Suggestion($input[0], {
            input: $input, after: $input, url: $el.attr('source-url'),
            valueProperty: $el.attr('value-property') || 'Id', displayProperty: $el.attr('display-property') || 'Name',
            maxSelection: parseInt($el.attr('max-selection') || '1', 10), delimiter: $el.attr('value-delimiter') || ',',
            minLength: parseInt($el.attr('min-length') || '1', 10), typeDelay: parseInt($el.attr('type-delay') || '400', 10),
            showOnClick: $el.is('[show-on-click]'), queryParams: $el.attr('query-params') ? JSON.parse($el.attr('query-params')) : {}
        });
        $el.add($input).data('plugin_suggestion', plugin);
        this.addById = $input[0].addById = plugin.addById.bind(plugin);
    });
}

// Fields of the page, and of forms loaded later into a modal or a container.
$(function () { initSuggestions(document); });
$(document).ajaxComplete(function () { setTimeout(function () { initSuggestions(document); }, 0); });
