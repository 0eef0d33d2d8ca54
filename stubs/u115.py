# 115 文件 API 的替身（Python 3 标准库）：127.0.0.1 上的 HTTP 代理，端口 8115 或第二个参数；
# 提取码即第一个参数目录里的文件名，下载地址也由这里交出。
import json, os, sys
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

folder, port = sys.argv[1], int((sys.argv + ['8115'])[2])

class Handler(SimpleHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        self.path = url.path
        code = parse_qs(url.query).get('pickcode', [None])[0]
        if code is None:
            return super().do_GET()
        path = os.path.join(folder, code)
        if os.path.isfile(path):
            answer = {'State': True, 'Data': {'FileName': code, 'FileSize': os.path.getsize(path),
                      'DownloadUrl': [{'Url': 'http://127.0.0.1:%d/%s' % (port, code)}]}}
        else:
            answer = {'State': False, 'Message': '提取码不存在：' + code}
        self.send_response(200)
        self.end_headers()
        self.wfile.write(json.dumps(answer).encode())

ThreadingHTTPServer(('127.0.0.1', port), partial(Handler, directory=folder)).serve_forever()
