// The software pages' commands: a product's (Views/AM/Product/Detail/_Header's softwareHelper: replace with a
// certified product, its state, delete), a licence's (Views/AM/SoftwareLicense/Detail/_Header's
// softwareLicensesHelper: delete), the licences of a product's objects (its Objects tab) and the software
// profiles' delete (Views/SWProfiles/Index). Each posts to the action the command names, then shows the list
// again (gridSettings: the page's list), or the page, or the list the deleted record was in.

// The products (gridSettings: the products list, or productId: the product's page; canModify: the person may
// change them).
function SoftwareHelper(gridSettings, isDetail, productId, canModify) {
    this.gridSettings = gridSettings;
    this.isDetail = isDetail;
    this.productId = parseInt(productId, 10) || 0;
    this.canModify = canModify;
}

SoftwareHelper.prototype = {
    selectedIds: function () {
        if (this.productId) return [this.productId];
        return $.map(this.gridSettings ? this.gridSettings.selectedRows() : [], function (r) { return r.rowData.ProductId || r.key; });
    },
    refresh: function () {
        if (this.gridSettings) this.gridSettings.$grid.alvaogrid('refresh');
        else window.location.reload();
    },
    // Product/ReplaceProduct's form; once replaced, the certified product's page.
    replaceProduct: function () {
        ShowModalWindow(AppBase + 'Product/ReplaceProduct', { productId: this.selectedIds()[0] }, function (answer) {
            window.location.href = CreateUrl(AppBase + 'Product/Index', { id: answer.id });
        });
    },
    // Product/ChangeStatus's form for the products.
    statusProduct: function () {
        var self = this;
        ShowModalWindowPost(AppBase + 'Product/ChangeStatus', $.param({ productIds: self.selectedIds() }, true), function () { self.refresh(); });
    },
    // Product/Delete after the question; a product's page then goes to the software list.
    deleteProduct: function () {
        var self = this;
        ShowModalDialog([
            DialogButtonFactory.Destructive(),
            DialogButtonFactory.CancelDestructive()
        ], Localization.AreYouSureYouWantToDeleteAllSelectedItems, Localization.Warning, function (result) {
            if (result !== DialogButtons.Destructive) return;
            $.post(AppBase + 'Product/Delete', $.param({ ids: self.selectedIds() }, true), function (answer) {
                if (answer.someProductFailedToDelete) ShowModalDialog([DialogButtonFactory.Confirm()], Localization.SomethingIsNotRight, Localization.Warning);
                if (self.isDetail && !answer.someProductFailedToDelete) window.location.href = AppBase + 'Software';
                else self.refresh();
            });
        });
    }
};

// The licences (gridSettings: the licences list, or softwareLicenseId: the licence's page).
function SoftwareLicensesHelper(gridSettings, isDetail, softwareLicenseId) {
    this.gridSettings = gridSettings;
    this.isDetail = isDetail;
    this.softwareLicenseId = parseInt(softwareLicenseId, 10) || 0;
}

SoftwareLicensesHelper.prototype = {
    // SoftwareLicense/Delete after the question; a licence kept (NotDeleted) is told; a licence's page then
    // goes to the licences list.
    deleteSoftwareLicense: function () {
        var self = this;
        var ids = self.softwareLicenseId ? [self.softwareLicenseId] : $.map(self.gridSettings.selectedRows(), function (r) { return r.key; });
        ShowModalDialog([
            DialogButtonFactory.Destructive(),
            DialogButtonFactory.CancelDestructive()
        ], Localization.AreYouSureYouWantToDeleteAllSelectedItems, Localization.Warning, function (result) {
            if (result !== DialogButtons.Destructive) return;
            $.post(AppBase + 'SoftwareLicense/Delete', $.param({ ids: ids }, true), function (answer) {
                var kept = answer && answer.NotDeleted;
                if (kept) ShowModalDialog([DialogButtonFactory.Confirm()], Localization.SomethingIsNotRight, Localization.Warning);
                if (!self.isDetail) self.gridSettings.$grid.alvaogrid('refresh');
                else if (!kept) window.location.href = AppBase + 'SoftwareLicenses';
            });
        });
    }
};

// The objects selected in a product's Objects tab (gridS) to assign a licence to: their ids and products.
function getAssignLicenseIds(gridS) {
    var rows = gridS ? gridS.selectedRows() : [];
    return {
        computerIds: $.unique($.map(rows, function (r) { return r.rowData.ObjectId || null; })),
        productIds: $.unique($.map(rows, function (r) { return r.rowData.ProductId || null; }))
    };
}

// The licence assignments selected there (rows with a licence item) to take away: their objects, products
// and licence items.
function getUnassignLicenseIds(gridS) {
    var rows = $.grep(gridS ? gridS.selectedRows() : [], function (r) { return !!r.rowData.intLicHistItemId; });
    return {
        computerIds: $.unique($.map(rows, function (r) { return r.rowData.ObjectId || null; })),
        productIds: $.unique($.map(rows, function (r) { return r.rowData.ProductId || null; })),
        licItemIds: $.map(rows, function (r) { return r.rowData.intLicHistItemId; })
    };
}

// The software profiles' delete (Views/SWProfiles/Index, after its question): ids ("3, 5") are the selected
// profiles no object uses (SWProfile/ProfileUsed), which SWProfile/Delete removes; profileUsed: some selected
// are used and stay, which the person is told; isDetail: a profile's own page, which then goes to the list.
function deleteSwProfiles(profileUsed, ids, isDetail) {
    var removed = ids ? $.post(AppBase + 'SWProfile/Delete', { ids: ids }) : $.Deferred().resolve().promise();
    removed.then(function () {
        if (profileUsed) ShowModalDialog([DialogButtonFactory.Confirm()], Localization.IsUsed, Localization.Warning);
        if (isDetail) window.location.href = AppBase + 'SWProfiles';
        else gridSettings.$grid.alvaogrid('refresh');
    });
}
