// The wiki index (WikiIndexView.ascx): draws the topic tree that the index panel's data-tree
// attribute holds (Json.NET's $id/$ref form) as nested links and, where data-editable is true, lets
// an editor drag a topic onto another: its upper edge places it before, its lower edge after, the
// rest makes it a sub-topic. The drop fills the module's hidden fields and posts its drop button.
(function ($) {
    function draw(panel) {
        var $panel = $(panel), ids = {};
        // Nodes written once are referred to by {"$ref": id} afterwards.
        function node(n) { return n && n.$ref ? ids[n.$ref] : (n && n.$id && (ids[n.$id] = n), n); }
        function list(nodes) {
            var $ul = $('<ul/>');
            $.each(nodes || [], function () {
                var n = node(this), $li = $('<li/>').appendTo($ul);
                $(n.url ? '<a/>' : '<span/>').attr('href', n.url || null).attr('data-value', n.value).text(n.text)
                    .toggleClass('selected', !!n.selected).appendTo($li);
                if (n.items && n.items.length) $li.append(list(n.items));
            });
            return $ul;
        }
        $panel.empty().append(list(JSON.parse($panel.attr('data-tree') || '[]')));
        if ($panel.attr('data-editable') !== 'true') return;

        var $scope = $panel.parent();
        $panel.find('[data-value]').attr('draggable', 'true')
            .on('dragstart', function (e) { e.originalEvent.dataTransfer.setData('text/plain', $(this).attr('data-value')); })
            .on('dragover', function (e) { e.preventDefault(); })
            .on('drop', function (e) {
                e.preventDefault();
                var height = this.offsetHeight, y = e.originalEvent.offsetY;
                $scope.find('[id$=IndexSourceIDHiddenField]').val(e.originalEvent.dataTransfer.getData('text/plain'));
                $scope.find('[id$=IndexDestinationIDHiddenField]').val($(this).attr('data-value'));
                $scope.find('[id$=IndexDropPositionHiddenField]').val(y < height / 4 ? 'before' : y > height * 3 / 4 ? 'after' : 'inside');
                __doPostBack($scope.find('[id$=IndexDroppedLinkButton]').attr('href').match(/__doPostBack\('([^']*)'/)[1], '');
            });
    }

    function drawAll() { $('[data-tree]').each(function () { draw(this); }); }
    $(function () {
        drawAll();
        // The index sits in an update panel: its partial postbacks bring a new tree.
        if (window.Sys && Sys.WebForms) Sys.WebForms.PageRequestManager.getInstance().add_endRequest(drawAll);
    });
})(jQuery);
