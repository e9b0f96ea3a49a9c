// Product filter Standard1 (Display.ascx.cs): a ticked or cleared value reloads the page with the
// ProductFilter query that the product list reads, "<definition id>=<value>|<value>&<definition id>=...",
// from its first page. The reset button's handler (registered by the control) clears it.
jQuery(function ($) {
    $('input.rvx-pf-s1-cb').change(function () {
        var values = {}, filter = [];
        $('input.rvx-pf-s1-cb:checked').each(function () {
            var id = this.id.match(/Definition-(\d+)-/)[1];
            (values[id] = values[id] || []).push(encodeURIComponent(this.value));
        });
        $.each(values, function (id, list) { filter.push(id + '=' + list.join('|')); });
        var url = new URL(location.href);
        url.searchParams.delete('PageViewNumber');
        if (filter.length) url.searchParams.set('ProductFilter', filter.join('&'));
        else url.searchParams.delete('ProductFilter');
        location.href = url.toString();
    });
});
