// Browser functions that the shared components call through IJSRuntime.

// MyUploadImage: opens the hidden file input.
window.triggerFileInput = function (element) {
    element.click();
};

// MyExcelExporter: makes a file from base64 content and answers an address the browser can open.
window.generatefile = function (filename, base64, mime) {
    const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
    return URL.createObjectURL(new File([bytes], filename, { type: mime }));
};

// MyPrintButton: prints the element with that id alone.
window.printCurrentTable = function (id) {
    const element = document.getElementById(id);
    if (!element) return;
    const styles = Array.from(document.querySelectorAll('link[rel="stylesheet"], style')).map(s => s.outerHTML).join('');
    const win = window.open('', '_blank');
    win.document.write(`<html><head><title>${document.title}</title>${styles}</head><body>${element.outerHTML}</body></html>`);
    win.document.close();
    win.onload = () => { win.print(); };
};
