// 页顶放“重新获取”按钮和空列表；sm115show 在列表里显示文件名和下载地址，或 Message
document.body.insertAdjacentHTML("afterBegin", "<button id=\"sm115rerun\">重新获取</button><ul id=\"sm115list\"></ul>");
function sm115show(data) {
    var html = "<li>" + (data.State ? data.Data.FileName : data.Message) + "</li>";
    for (var i = 0; data.State && i < data.Data.DownloadUrl.length; i++) {
        var url = data.Data.DownloadUrl[i].Url;
        html += "<li><a href=\"" + url + "\">" + url + "</a></li>";
    }
    document.getElementById("sm115list").innerHTML = html;
}
